/*
 * Enum of three feature levels; with no explicit values, they are numbered 0, 1 and 2.
 */
namespace DRAVEVIO.Robotics.ProcessPac
{
    public enum FeatureLevel
	{
        Online,
        Free,
        Full
	}
}
