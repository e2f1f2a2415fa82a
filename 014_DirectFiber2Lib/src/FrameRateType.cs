namespace DirectFiber2Lib
{
	/// <summary>
	/// Frame rate settings numbered from 0, fastest first, halving each step.
	/// </summary>
	public enum FrameRateType
	{
		FRT_30 = 0,
		FRT_15 = 1,
		FRT_7PT5 = 2,
		FRT_3PT75 = 3
	}

}
