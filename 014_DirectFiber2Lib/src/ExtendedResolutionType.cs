namespace DirectFiber2Lib
{
	/// <summary>
	/// Resolution modes numbered 0 to 3, passed as integers over COM.
	/// </summary>
	public enum ExtendedResolutionType
	{
		ERT_640x480 = 0,
		ERT_1280x960 = 1,
		ERT_Windowed = 2,
		ERT_Decimated = 3
	}

}
