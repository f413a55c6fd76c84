/*
 * Adds a "Process" tab of VR input-mode buttons when a VR session starts on the active station,
 * and takes it down when the session ends. InitInterface must run first to subscribe the two
 * session handlers. The two static flags are shared by all methods and record whether handlers are
 * subscribed and whether the tab was added. Sessions whose station is not the active one are
 * ignored.
 */
using DRAVEVIO.Robotics.ProcessPac;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes;
using RobotStudio.API;
using RobotStudio.API.Internal;
using System;
using DRAVEVIO.Robotics.RobotStudioArc.Common;


namespace DRAVEVIO.Robotics.RobotStudioArc.VR
{
    public static class VrPathInterface
    {
  
        public static bool InterfaceInitiated = false;
        public static bool MenusAdded = false;

        public static void InitInterface()
        {
            // Without this guard, a second call would subscribe the handlers again, and each
            // session event would run them twice.
            if (!InterfaceInitiated)
            {
                VrEnvironment.SessionStarted += VrEnvironment_SessionStarted;
                VrEnvironment.SessionEnded += VrEnvironment_SessionEnded;
            }
            InterfaceInitiated = true;
        }

        public static void RemoveInterface()
        {
            VrEnvironment.SessionStarted -= VrEnvironment_SessionStarted;
            VrEnvironment.SessionEnded -= VrEnvironment_SessionEnded;
            InterfaceInitiated = false;
            // Unsubscribing above always happens; the cleanup below only matters once
            // SessionStarted has added the tab.
            if (!MenusAdded) return;
            //remove the tempgraphics
            try
            {
                if (Station.ActiveStation != null && VrEnvironment.Session != null)
                {
                    SpectatorData.ClearAvatarTempGraphic();                    
                    SpectatorData.ClearCameraTempGraphic();
                    // Returning here leaves MenusAdded and the project-object-changed block as
                    // they are.
                    if (Station.ActiveStation != VrEnvironment.Session.Station)
                    {
                        return; //must not try to remove since this is a "ghost" call
                    }
                }
            }
            catch { }
            // Reached after an exception from the clearing calls too, because the empty catch
            // swallows it.
            AppSettings.BlockProjectObjectChangedEvent = false;
            MenusAdded = false;

        }

        private static void VrEnvironment_SessionEnded(object sender, EventArgs e)
        {
            RemoveInterface();
        }

        private static void VrEnvironment_SessionStarted(object sender, EventArgs e)
        {
            // Uses the same station comparison as RemoveInterface, so both handlers ignore the
            // same sessions.
            if (Station.ActiveStation != VrEnvironment.Session.Station)
            {
                return; //must not add the hooks, getting here is because of a "ghost"-call
            }
            VrTabMenuPane Process = new VrTabMenuPane("Process", myImages.VrProcessPac, 0.12, 0.25);
           
            // Each button carries its own mode instance, and a VrMenuNewLine between buttons
            // starts a new row.
            Process.Items.Add(new VrMenuInputModeButton(new SelectCreateProcMode(), "Select Path"));
            Process.Items.Add(new VrMenuNewLine());
            Process.Items.Add(new VrMenuInputModeButton(new JogToolMode(),"Jog Utility"));
            Process.Items.Add(new VrMenuNewLine());
            Process.Items.Add(new VrMenuInputModeButton(new MoveToMode(), "Move To"));
            Process.Items.Add(new VrMenuNewLine());
            Process.Items.Add(new VrMenuInputModeButton(new CreateAirMoveMode(), "Move Instr"));
            Process.Items.Add(new VrMenuNewLine());
            Process.Items.Add(new VrMenuInputModeButton(new CreateProcessPathMode(), "Process"));
            Process.Items.Add(new VrMenuNewLine());
            Process.Items.Add(new VrMenuInputModeButton(new CreateSearchMode(), "Search Instr"));
            if(ProcessPacHelper.NormalGraphicControlWindowOpen())
            {
                //adding an empty line to move the button to max 4 rows 
                Process.Items.Add(new VrMenuNewLine());
                Process.Items.Add(new VrMenuInputModeButton(new SpectatorViewMode(), "Set View"));
           }

            VrEnvironment.Session.UserInterface.TabPane.MenuPanes.Add(Process);
            // Stays set while the tab exists; RemoveInterface clears it again.
            AppSettings.BlockProjectObjectChangedEvent = true;            
            MenusAdded = true;
        }

        private static Uri GetImageSource(string imageName, string imageExtension)
        {
            // Builds a WPF pack URI into the UI assembly's Resources folder, e.g. ("icon", ".png")
            // gives ".../Resources/icon.png".
            return new Uri("pack://application:,,,/DRAVEVIO.Robotics.RobotStudioArc.UI;component/Resources/" + imageName + imageExtension);
        }
    }
}
