/// <summary>
/// Target platform, read from the config as a number.
/// </summary>
public enum PLATFORM_TYPE
{
	PC = 0,
	ANDROID = 1,
	IOS = 2
}
