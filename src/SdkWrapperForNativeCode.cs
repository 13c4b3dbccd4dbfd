namespace SdkWrapperLibrary
{
	/// <summary>
	/// The native caller's wrapper. Module1 reads and writes its first byte as the initialized flag.
	/// </summary>
	internal struct SdkWrapperForNativeCode
	{
		internal byte Initialized;
	}
}
