using RobotStudio.Services.RobApi;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace DRAVEVIO.Robotics.RobotStudioArc.Online;

/// <summary>
/// The controller status window: the real controller's name, operating mode, execution state and
/// RAPID mastership. With FollowExecution it follows the execution state while it is open.
/// </summary>
public class TPControl : UserControl
{
	private readonly RobControllerConnection _Controller;
	private readonly ControllerStatusInfo _StatusInfo;
	private readonly bool _FollowExecution;
	private readonly List<uint> _Subscriptions = new List<uint>();
	private readonly Label _Mode = new Label { AutoSize = true, Text = "-" };
	private readonly Label _Execution = new Label { AutoSize = true, Text = "-" };
	private readonly Label _Mastership = new Label { AutoSize = true, Text = "-" };

	public TPControl(RobControllerConnection Controller, ControllerStatusInfo StatusInfo, bool FollowExecution)
	{
		_Controller = Controller;
		_StatusInfo = StatusInfo;
		_FollowExecution = FollowExecution;
		var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown };
		panel.Controls.Add(new Label { AutoSize = true, Text = StatusInfo.ControllerType + " " + StatusInfo.SystemName });
		panel.Controls.Add(_Mode);
		panel.Controls.Add(_Execution);
		panel.Controls.Add(_Mastership);
		Controls.Add(panel);
	}

	public bool ControllerInAuto
	{
		set
		{
			OnUi(() => _Mode.Text = value ? "Auto" : "Manual");
			ShowMastership();
		}
	}

	public async Task Init()
	{
		ControllerInAuto = await _Controller.Controller.GetOperatingMode() == RobControllerOperatingMode.Auto;
		ShowExecutionState(await _Controller.Rapid.GetControllerExecutionState());
		if (_FollowExecution)
		{
			_Subscriptions.Add(await _Controller.Rapid.SubscribeOnControllerExecutionState((conn, state) => ShowExecutionState(state)));
		}
	}

	private void ShowExecutionState(RobControllerExecutionState State)
	{
		OnUi(() => _Execution.Text = "Execution: " + State);
		ShowMastership();
	}

	private void ShowMastership()
	{
		OnUi(() => _Mastership.Text = _StatusInfo.MastershipRapid_HeldByMe ? "RAPID mastership: held" : "RAPID mastership: not held");
	}

	private void OnUi(MethodInvoker Update)
	{
		if (InvokeRequired)
			BeginInvoke(Update);
		else
			Update();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && _Subscriptions.Count > 0)
		{
			_Controller.TryUnsubscribe(_Subscriptions);
			_Subscriptions.Clear();
		}
		base.Dispose(disposing);
	}
}
