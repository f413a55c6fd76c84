/*
 * Provides the single root "Process" node of the templates tree. It is created lazily with
 * double-checked locking and is reached only through Instance. RefreshTreeNode rebuilds its
 * children as one NodeProcess per process reference from the template manager. ClearInstance drops
 * the shared node, so the next Instance access constructs a new one that is relabelled from the
 * station's current active task and given a new UID.
 */
using DRAVEVIO.Robotics.RobotStudioArc.Business;
using DRAVEVIO.Robotics.RobotStudioArc.Common;
using DRAVEVIO.Robotics.RobotStudio.UI;
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace DRAVEVIO.Robotics.RobotStudioArc.UI
{
    public sealed class NodeTemplates : ComponentsBrowserNode
    {
        #region Properties
        public override ComponentsNodeType Type
        {
            get
            {
                return ComponentsNodeType.Templates;
            }
        }

        internal override string UID
        {
            get
            {
                return uid;
            }
        }

        private string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    base.Text = value;
                    _text = value;
                }
                else
                {
                    throw new Exception("Text is empty");
                }
            }
        }
        #endregion Properties

        #region Constructors
        private string _text = string.Empty;
        private string uid;
        /// <summary>
        /// volatile so that a thread reading a non-null instance outside the lock sees a fully
        /// constructed node.
        /// </summary>
        private static volatile NodeTemplates instance;
        private static readonly object SyncRoot = new Object();

        /// <summary>
        /// Constructs a new ComponentsBrowserNode, to be used as the root Templates object.
        /// </summary>
        private NodeTemplates()
        {
            Init();

            // The label includes the active task name when available; for example, task "T_ROB1"
            // gives "Process (T_ROB1)". A missing station, missing task, or empty name gives plain
            // "Process". Both labels are non-empty, so the Text setter never throws here.
            var station = StationHelper.GetStation()?.ActiveTask?.Name;

            if (!string.IsNullOrEmpty(station))
            {
                Text = "Process (" + station + ")";                 
            }
            else
            {
                Text = "Process";     
            }

            // The header carries the fixed key "Templates", independent of the displayed label.
            WpfTreeHeader currentHeader = new WpfTreeHeader("Templates", -1, null);
            Header = currentHeader;
            // A new GUID is generated for each construction, so a root rebuilt after ClearInstance
            // has a different UID.
            uid = Guid.NewGuid().ToString();
            
        }
        #endregion Constructors
        public static NodeTemplates Instance
        {
            get
            {
                // The unlocked check avoids taking the lock once the node exists. The second check
                // inside the lock stops two threads that both saw null from each constructing a
                // node.
                if (instance == null)
                {
                    lock
                        (SyncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new NodeTemplates();
                        }
                    }
                }
                return instance;
            }
        }


        protected override void Init()
        {
            base.Init();
            InitDragDropProperties();
            UpdateTreeNodeImage();
        }

        #region Methods
        public void RefreshTreeNode()
        {
            // Works on the shared Instance rather than this object. It clears all children and
            // then creates new NodeProcess objects in ProcessRefs order. A process with an empty
            // name throws midway, leaving only the nodes added before it.
            NodeTemplates.Instance.Children.Clear();
            foreach (ArcProcess arcProcess in TemplateManager.Instance.ArcTemplatesCollection.ProcessRefs)
            {
                NodeTemplates.Instance.Children.Add(new NodeProcess(arcProcess));
            }
        }
        #endregion Methods
        /// <summary>
        /// Resets without taking SyncRoot; the next Instance read constructs a fresh root.
        /// </summary>
        internal static void ClearInstance()
        {
            instance = null; 
        }
        
        public override void UpdateTreeNodeImage()
        {
            Image = new BitmapImage(UIDef.ImageSource("Rbn_Task_DataManager_16", ".png"));
        }
    }
}
