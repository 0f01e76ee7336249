using UnityEngine;
using System.Collections.Generic;

public class ShaderManager : MonoBehaviour {
	private static ShaderManager _instance = null;
	public static ShaderManager Instance {
		get {
			return _instance;
		} // get
	} // Instance

	public List<Shader> Shaders = new List<Shader>();

	void Awake()
	{
		// destroy if already exists
		if( Instance != null ) 
			return;

		DontDestroyOnLoad(this); 
		_instance = this;
	} // Awake

   
	/// <summary>
	/// Null when no instance exists yet or no shader matches; with repeated names the first in the
	/// list wins.
	/// </summary>
	public static Shader GetShader( string name )
	{
		if( Instance != null ) {
			return Instance.GetShaderByName( name );
		} // if
		return null;
	} // Shader GetShader( string item )

	public static Shader GetShader( int index )
	{
		if( Instance != null ) {
			return Instance.GetShaderByIndex( index );
		} // if
		return null;
	} // Shader GetShader( int index )

	public Shader GetShaderByName( string name )
	{
		for( int i = 0; i < Shaders.Count; ++i )
		{
			if( Shaders[ i ].name == name )
			{
				return Shaders[ i ];										
			} // if
		} // for

		return null;
	} // Shader GetShaderByName
   
	/// <summary>
	/// An out-of-range index, negative included, gives null rather than throwing.
	/// </summary>
	public Shader GetShaderByIndex( int index )
	{
		if( index >= 0 && index < Shaders.Count )
		{
			return Shaders[ index ];										
		} // if


		return null;
	} // GetShaderByIndex   
	 
}
