/*
 * Holds a stream rate and latency, which are 2 and 1 unless set otherwise.
 */
namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

public class Streamsettings
{
	public int Rate { get; set; } = 2;

	public int Latency { get; set; } = 1;

	public Streamsettings()
	{
	}

	public Streamsettings(int Rate, int Latency)
	{
		this.Rate = Rate;
		this.Latency = Latency;
	}
}
