namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Controls.Toolkit
{
    /// <summary>
    /// A toggle button with a title and an image (the path browser's Target/Instruction switch).
    /// </summary>
    public class CustomToggleButton : System.Windows.Controls.Primitives.ToggleButton
    {
        private string _title;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                Content = value;
            }
        }

        public System.Drawing.Image CustomImage { get; set; }
    }
}
