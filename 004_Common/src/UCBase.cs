/*
 * Provides a base user control for tool windows. Derived controls override the data hooks
 * UpdateDataToControls, UpdateDataFromControls, Apply and ValidateCurrentUC, and raise the OK,
 * Apply, Close, Cancel, undo and data-changed events that a host subscribes to. The control
 * follows the UI theme: the constructor subscribes to ThemeChanged and Dispose unsubscribes.
 * Activation copies ControlHeaderText into Text, and deactivation also detaches graphic picking,
 * which a flag limits to one attached handler. Escape raises CancelPressed, and disposing raises
 * ClosePressed.
 */
using DRAVEVIO.Robotics.RobotStudio;
using DRAVEVIO.Robotics.RobotStudio.Environment;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.RobotStudio.Stations.Forms;
using System;
using System.Windows.Forms;



namespace DRAVEVIO.Robotics.RobotStudioArc.Common
{
    public enum eUCShowButtonType
    {
        ShowAll,
        HideAll,
        ShowApply,
        ShowApplyCancelOnly

    }
    public class UCBase : UserControl
    {
        #region Field Name

        public const string STRUCBASE = "UCBase";
        #endregion

        /// <summary>
        /// Passed as the event data when SendUndoHandler raises UndoHandler; it stays null until a
        /// derived class sets it.
        /// </summary>
        public EventArgs UndoEventData = null;

        protected bool _ucActivated = false;
        /// <summary>
        /// This class only clears _blockEventFlag, in UpdateDataToControls; BlockEventFlagBackup
        /// and BlockEventFlagRestore save and restore it through _tempBlockEventFlag.
        /// </summary>
        protected bool _blockEventFlag = false;

        private bool _tempBlockEventFlag = false;

        public virtual event EventHandler OKPressed;
        public virtual event EventHandler ApplyPressed;
        public virtual event EventHandler ClosePressed;
        public virtual event EventHandler CancelPressed;
        public virtual event CommonUCEventUndo UndoHandler;
        private bool m_ucDataChanged = false;
        public bool UcDataChanged { get { return m_ucDataChanged; } set { m_ucDataChanged = value; } }
        public event UCBaseDataChangedEvent DataChanged;

        /// <summary>
        /// Backup and restore share one saved slot, so a second backup made before a restore
        /// overwrites the first saved value.
        /// </summary>
        protected void BlockEventFlagBackup()
        {
            this._tempBlockEventFlag = this._blockEventFlag;
        }

        protected void BlockEventFlagRestore()
        {
            this._blockEventFlag = this._tempBlockEventFlag;
        }


        public virtual void ControllerChanged()
        {
        }


        private string _controlHeaderText;
        public event EventHandler ControlHeaderTextChanged;
        /// <summary>
        /// Every assignment raises ControlHeaderTextChanged with null event args, even when the
        /// value is unchanged.
        /// </summary>
        public string ControlHeaderText
        {
            get { return this._controlHeaderText; }
            set
            {
                this._controlHeaderText = value;
                if (this.ControlHeaderTextChanged != null)
                {
                    this.ControlHeaderTextChanged(this, null);
                }
            }
        }

        private bool _controlVisibleFlag = true;
        public bool ControlVisibleFlag
        {
            get { return this._controlVisibleFlag; }
            set { this._controlVisibleFlag = value; }
        }

        /// <summary>
        /// The base version always returns 0×0 and ignores assignments, so RememberLastWindowSize
        /// stores nothing unless a derived class overrides this property.
        /// </summary>
        public virtual System.Drawing.Size LastWindowSize
        {
            get { return new System.Drawing.Size(0, 0); }
            set { }
        }

        public virtual System.Drawing.Point LastWindowPosition
        {
            get { return new System.Drawing.Point(); }
            set { }
        }

        private bool m_ucSizable = true;
        public bool UcSizable { get { return this.m_ucSizable; } set { this.m_ucSizable = value; } }


        private string m_helpTopic;
        public string HelpTopic
        {
            get
            {
                return this.m_helpTopic;
            }
            set
            {
                this.m_helpTopic = value;
            }
        }

        protected string m_undoStepName;
        public virtual string UndoStepName
        {
            get
            {
                return m_undoStepName;
            }
            set
            {
                m_undoStepName = value;
            }
        }

        
        private object m_parentObject;
        public object ParentObject
        {
            get
            {
                return this.m_parentObject;
            }
            set
            {
                this.m_parentObject = value;
            }
        }

        public bool UseCopyForEditing = true;

        public delegate void CommonUCEventEnabled(object sender, bool enable);
        public delegate void CommonUCEventUndo(object sender, EventArgs e);

        public UCBase()
        {
            // The visual style's event holds a reference to this control until Dispose removes the
            // handler.
            UIEnvironment.VisualStyle.ThemeChanged += new System.EventHandler(this.VisualStyle_ThemeChanged);
        }

        private void VisualStyle_ThemeChanged(object sender, EventArgs e)
        {
            this.BackColor = UIHelper.GetBackGroundColor();
        }

        public virtual void UpdateDataFromControls()
        {
        }

        /// <summary>
        /// The default Apply only copies control values back into the data; an override that calls
        /// base keeps that step.
        /// </summary>
        public virtual void Apply()
        {
            UpdateDataFromControls();
        }

        public virtual void UpdateDataToControls()
        {
            // The base version only clears _blockEventFlag, so an override that fills the controls
            // and then calls base ends with events unblocked.
            this._blockEventFlag = false;
        }



        /// <summary>
        /// The default accepts everything: it returns true and sets errorInfo to an empty string.
        /// </summary>
        public virtual bool ValidateCurrentUC(out string errorInfo)
        {
            bool retValue = true;
            errorInfo = string.Empty;
            return retValue;
        }
      

        public virtual void RememberLastWindowSize()
        {
            this.LastWindowSize = this.Size;
        }

        public virtual void ActivateControl()
        {
            this.Text = this.ControlHeaderText;
            this._ucActivated = true;
        }

        /// <summary>
        /// Also detaches graphic picking, so the control stops getting pick events once it is
        /// deactivated.
        /// </summary>
        public virtual void DeactivateControl()
        {
            this._ucActivated = false;
            this.DisableGraphicPick();
        }




        protected bool _GraphicPickModeActive = false;

        /// <summary>
        /// The flag check stops the handler from being attached twice, which would make it run
        /// twice for each pick.
        /// </summary>
        public virtual void EnableGraphicPick()
        {
            if (!this._GraphicPickModeActive)
            {
                GraphicPicker.GraphicPick += new GraphicPickEventHandler(GraphicPicker_GraphicPick);
                this._GraphicPickModeActive = true;
            }
        }

        public virtual void DisableGraphicPick()
        {
            if (this._GraphicPickModeActive)
            {
                // Removing through a new delegate works because delegates for the same method and
                // target compare equal.
                GraphicPicker.GraphicPick -= new GraphicPickEventHandler(GraphicPicker_GraphicPick);
                this._GraphicPickModeActive = false;
            }
        }

        protected virtual void GraphicPicker_GraphicPick(Object sender, GraphicPickEventArgs e)
        {
        }

        /// <summary>
        /// Handles removal of the referenced object by deactivating and then sending DataChanged
        /// with false, which also clears UcDataChanged.
        /// </summary>
        protected virtual void m_refObject_ObjectRemoved(object sender, EventArgs e)
        {
            this.DeactivateControl();
            this.SendDataChanged(false);
        }

        /// <summary>
        /// Each Send method raises its event only when a handler is attached; with none attached it
        /// does nothing.
        /// </summary>
        public virtual void SendOKPressed()
        {
            if (this.OKPressed != null)
            {
                this.OKPressed(this, new EventArgs());
            }
        }

        public virtual void SendApplyPressed()
        {
            if (this.ApplyPressed != null)
            {
                this.ApplyPressed(this, new EventArgs());
            }
        }

        public virtual void SendClosePressed()
        {
            if (this.ClosePressed != null)
            {
                this.ClosePressed(this, new EventArgs());
            }
        }

        protected virtual void SendCancelPressed()
        {
            if (this.CancelPressed != null)
            {
                this.CancelPressed(this, new EventArgs());
            }
        }

        protected virtual void SendUndoHandler()
        {
            if (this.UndoHandler != null)
            {
                this.UndoHandler(this, UndoEventData);
            }
        }

        public delegate void UCBaseDataChangedEvent(object sender, bool enable);

        /// <summary>
        /// Stores enable in UcDataChanged before raising DataChanged, so handlers already see the
        /// updated flag.
        /// </summary>
        public void SendDataChanged(bool enable)
        {
            this.UcDataChanged = enable;
            if (this.DataChanged != null)
            {
                this.DataChanged(this, enable);
            }
        }

        /// <summary>
        /// Escape raises CancelPressed but the key still goes to the base handler, whose result is
        /// returned.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == Keys.Escape)
            {
                this.SendCancelPressed();
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }


        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // UCBase
            // 
            this.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = UCBase.STRUCBASE;
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Raises ClosePressed and always returns true.
        /// </summary>
        public virtual bool CloseWindow()
        {
            this.SendClosePressed();
            return true;
        }

        /// <summary>
        /// Unsubscribes from the theme and then raises ClosePressed, so a control closed through
        /// CloseWindow and later disposed raises ClosePressed twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                UIEnvironment.VisualStyle.ThemeChanged -= new System.EventHandler(this.VisualStyle_ThemeChanged);
                this.SendClosePressed();
            }
            base.Dispose(disposing);
        }
    }
}
