/*
 * Writes any serializable object to a file with BinaryFormatter and reads it back; the component
 * itself only registers as a persistent singleton. Save creates or overwrites the file at
 * savePath.
 */
using UnityEngine;
using System.IO; 
using System.Runtime.Serialization.Formatters.Binary;

public class SaveManager : MonoBehaviour {

	private static SaveManager _instance;
	public static SaveManager Instance
	{
		get
		{
			return _instance;
		}
	}

	void Awake()
	{
		// destroy if already exists
		if( Instance != null ) 
			return;

		DontDestroyOnLoad(this); 
		_instance = this;
	} // Awake
	
	void OnApplicationPause( bool paused ){
		if( paused ){
			
		}else{
			
		} // else
	} // OnApplicationPause

	public static void Save( object toSave, string savePath ){

		BinaryFormatter formatter = new BinaryFormatter();
		FileStream fileStream = File.Create( savePath );
		formatter.Serialize( fileStream, toSave );
		fileStream.Close();

		Debug.Log( "save to : " + savePath );
	} 

	/// <summary>
	/// When the file is missing, toLoad is left unchanged and nothing is logged, so callers should
	/// set a default first.
	/// </summary>
	public static void Load(  ref object toLoad, string loadPath ){
		if( File.Exists( loadPath )){

			BinaryFormatter formatter = new BinaryFormatter();
			FileStream fileStream = File.Open( loadPath, FileMode.Open );
			toLoad = formatter.Deserialize( fileStream );
			fileStream.Close(); 
			
			Debug.Log( "loaded from : " + loadPath );
		} // if
	}

 
}
