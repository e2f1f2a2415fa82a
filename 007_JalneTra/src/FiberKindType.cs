/*
 * Declares CenterType, valued 1 and 2, and the zero-based FiberKindType, whose FK_Count equals 8,
 * one past FK_SFP.
 */
namespace JalneTra
{
    public enum CenterType
    {
        CT_Glass = 1,
        CT_Hole = 2
    }

    public enum FiberKindType
    {
        FK_Simplex,
        FK_Ribbon,
        FK_Jewel,
        FK_BallLens,
        FK_Custom,
        FK_E2000,
        FK_FlatLens,
        FK_SFP,
        FK_Count
    }
}
