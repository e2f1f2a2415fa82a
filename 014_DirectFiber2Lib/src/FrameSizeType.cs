namespace DirectFiber2Lib
{
	/// <summary>
	/// Frame sizes numbered 1 to 15 by increasing area. No member is 0, and FrameSizeToSize
	/// converts a member to pixel width and height.
	/// </summary>
	public enum FrameSizeType
	{
		FS_640x480 = 1,
		FS_640x640 = 2,
		FS_800x600 = 3,
		FS_960x720 = 4,
		FS_960x960 = 5,
		FS_1024x768 = 6,
		FS_1280x960 = 7,
		FS_1280x1280 = 8,
		FS_1408x1056 = 9,
		FS_1600x1200 = 10,
		FS_1920x1440 = 11,
		FS_1920x1920 = 12,
		FS_2048x1536 = 13,
		FS_2560x1920 = 14,
		FS_2816x2112 = 15
	}

}
