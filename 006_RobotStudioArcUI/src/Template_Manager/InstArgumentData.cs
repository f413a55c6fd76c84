/*
 * Holds one instruction argument as a bindable row: its name, current value, the control type and
 * list of choices, and an optional process-package argument object. Every setter except
 * DefaultValue stores its field and then calls NotifyPropertyChanged with the property's own name,
 * so bound views refresh. DefaultValue is a plain auto-property and raises nothing.
 */
using System.Collections.ObjectModel;
using System.Security.Policy;
using DRAVEVIO.Robotics.ProcessPac;


namespace DRAVEVIO.Robotics.RobotStudioArc.UI.Template_Manager
{
    public class InstArgumentData:ViewBase
    {
        #region Attributes
        private string _name=string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value;
                NotifyPropertyChanged("Name");    
            }
        }

        private string _controlType=string.Empty;
        public string ControlType
        {
            get { return _controlType; }
            set { _controlType = value;
                NotifyPropertyChanged("ControlType");
            }
        }
        private PpInstructionArgumentData _instData;
        public PpInstructionArgumentData InstData
        {
            get { return _instData; }
            set { _instData = value;
                NotifyPropertyChanged("InstData");
            }
        }

        private ObservableCollection<string> _values = new ObservableCollection<string>();
        
        public ObservableCollection<string> Values
        {
            get { return _values; }
            // Replaces the whole collection and notifies, while adding or removing single entries
            // is reported through the collection's own change events instead.
            set { _values = value;
                NotifyPropertyChanged("Values");
            }
        }
        private bool _isCommonArgData;

        public bool IsCommonArgData
        {
            get { return _isCommonArgData; }
            set { _isCommonArgData = value;
                NotifyPropertyChanged("IsCommonArgData");
            }
        }
        private string _value = string.Empty;

        public string Value
        {
            get { return _value; }
            set { _value = value;
                NotifyPropertyChanged("Value");
            }
        }

        public string DefaultValue { get; set; }
        #endregion
        /// <summary>
        /// Seeds the choice list with the given value only if it is not already present, and
        /// records it as DefaultValue. For example, ("Speed", "v100") leaves Values as ["v100"],
        /// with Value and DefaultValue both "v100".
        /// </summary>
        public InstArgumentData(string Name,string Value) 
        {
            this.Name = Name;
            this.Value = Value;
            if (!Values.Contains(Value))
            {
                Values.Add(Value);
            }
            DefaultValue = Value;
        }

        /// <summary>
        /// Unlike the two-argument constructor, this one leaves Values empty and DefaultValue null,
        /// and keeps the given argument data in InstData.
        /// </summary>
        public InstArgumentData(string Name, string Value,PpInstructionArgumentData instData)
        {
            this.Name = Name;
            this.Value = Value;
            InstData = instData;
        }
    }
}
