using System;
using System.Collections.Generic;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using DRAVEVIO.Robotics.Math;
using DRAVEVIO.Robotics.RobotStudio;

namespace DRAVEVIO.Robotics.ProcessPac
{
    using Math = System.Math;
    /// <summary>
    /// Class PpConfigurationSelectionTools.
    /// </summary>
    public class PpConfigurationSelectionTools
    {
        /// <summary>
        /// Class PpConfigurationSelectionTools.
        /// </summary>
        public PpConfigurationSelectionTools() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="PpConfigurationSelectionTools"/> class.
        /// </summary>
        /// <param name="AllSolutions">All solutions.</param>
        /// <param name="InitialConfig">The initial configuration.</param>
        /// <param name="ReferenceConfig">The reference configuration.</param>
        /// <param name="Title">The title.</param>
        /// <param name="OnVR">if set to <c>true</c> [on vr].</param>
        public PpConfigurationSelectionTools(ConfigurationData[] AllSolutions, ConfigurationData InitialConfig, ConfigurationData ReferenceConfig, string Title, bool OnVR)
        {
            this._Title = Title;
            this.ConfigurationDatas = new ConfigurationSolutionList();

            this._InitialConfig = InitialConfig;
            this._ReferenceConfig = ReferenceConfig;

            for (int i = 0; i < AllSolutions.Length; i++)
            {
                ConfigurationDatas.Add(new PpConfigurationSolution(AllSolutions[i], OnVR));
            }
            UpdateRatingAndSortConfigurationDatas(true);

            IndexNewConfig = IndexInitialConfig;
        }
        public PpConfigurationSelectionTools(ConfigurationData[] AllSolutions, ConfigurationData InitialConfig, ConfigurationData ReferenceConfig, string Title, bool OnVR, bool PrioritizeAxis5)
        {
            this._Title = Title;
            this.ConfigurationDatas = new ConfigurationSolutionList();

            this._InitialConfig = InitialConfig;
            this._ReferenceConfig = ReferenceConfig;

            for (int i = 0; i < AllSolutions.Length; i++)
            {
                ConfigurationDatas.Add(new PpConfigurationSolution(AllSolutions[i], OnVR));
            }
            UpdateRatingAndSortConfigurationDatas(PrioritizeAxis5);

            IndexNewConfig = IndexInitialConfig;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            ConfigurationDatas.Clear();
            _InitialConfig = new ConfigurationData();
            _ReferenceConfig = new ConfigurationData();
            IsJointTarget = false;
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        /// <value>The title.</value>
        public string Title
        {
            get { return _Title; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is joint target.
        /// </summary>
        /// <value><c>true</c> if this instance is joint target; otherwise, <c>false</c>.</value>
        public bool IsJointTarget { get; set; } = false;

        /// <summary>
        /// The configuration datas
        /// </summary>
        public ConfigurationSolutionList ConfigurationDatas = new ConfigurationSolutionList();
        private int IndexNewConfig;

        private string _Title = "";
        private ConfigurationData _InitialConfig = new ConfigurationData();
        private ConfigurationData _ReferenceConfig = new ConfigurationData();

        /// <summary>
        /// Updates the rating and sort configuration datas.
        /// </summary>
        /// <param name="PrioritizeAxis5">if set to <c>true</c> [prioritize axis5].</param>
        public void UpdateRatingAndSortConfigurationDatas(bool PrioritizeAxis5 = true)
        {
            int Priority1 = PrioritizeAxis5 ? 10 : 100;
            int Priority2 = PrioritizeAxis5 ? 100 : 10;

            double[] RJval = _ReferenceConfig.GetJointValues();
            bool RefJvalDataOK = (RJval != null) && (RJval.Length >= 6);

            if ((RJval != null) && (RJval.Length == 7))
            {
                // 7 axis robot so must not use axis 5 sign

                int SignAxis5Ref = 1;
                int CfxRef = CfxWithoutAxis5(_ReferenceConfig.Cfx, out SignAxis5Ref);

                for (int i = 0; i < ConfigurationDatas.Count; i++)
                {
                    PpConfigurationSolution ThisConfigdata = ConfigurationDatas[i];
                    int SignAxis5;
                    int ThisCfx = CfxWithoutAxis5(ThisConfigdata.ConfigurationData.Cfx, out SignAxis5);

                    // Calc a rating for this configuration
                    int Rating = 10000000 * Math.Abs(CfxRef - ThisCfx);
                    Rating += 100000 * Math.Abs(_ReferenceConfig.Cf1 - ThisConfigdata.ConfigurationData.Cf1);
                    double[] TempJointValues = ThisConfigdata.ConfigurationData.GetJointValues();
                    Rating += (Math.Abs(RJval[2] - TempJointValues[2]) < 0.001) ? 0 : 10000;
                    Rating += Priority1 * Math.Abs(_ReferenceConfig.Cf4 - ThisConfigdata.ConfigurationData.Cf4);                    
                    Rating += (Math.Sign(SignAxis5Ref) == Math.Sign(SignAxis5)) ? 0 : Priority2; // Sign of flip
                    Rating += Math.Abs(_ReferenceConfig.Cf6 - ThisConfigdata.ConfigurationData.Cf6);

                    ThisConfigdata.Rating = Rating;
                }
            }
            else
            {
                int SignAxis5Ref = 1;
                int CfxRef = CfxWithoutAxis5(_ReferenceConfig.Cfx, out SignAxis5Ref);

                for (int i = 0; i < ConfigurationDatas.Count; i++)
                {
                    PpConfigurationSolution ThisConfigdata = ConfigurationDatas[i];
                    int SignAxis5;
                    int ThisCfx = CfxWithoutAxis5(ThisConfigdata.ConfigurationData.Cfx, out SignAxis5);

                    // Calc a rating for this configuration
                    int Rating = 1000000 * Math.Abs(CfxRef - ThisCfx);
                    Rating += 10000 * Math.Abs(_ReferenceConfig.Cf1 - ThisConfigdata.ConfigurationData.Cf1);
                    Rating += Priority1 * Math.Abs(_ReferenceConfig.Cf4 - ThisConfigdata.ConfigurationData.Cf4);
                    
                    if (RefJvalDataOK)
                    {
                        double[] TempJointValues = ThisConfigdata.ConfigurationData.GetJointValues();
                        if ((TempJointValues != null) && (TempJointValues.Length == 6))
                        {
                            // Bias towards test axis 5 Sign equals reference axis 5 sign
                            Rating += (Math.Sign(TempJointValues[4]) == Math.Sign(RJval[4])) ? 0 : Priority2;
                        }
                    }
                    else
                    {
                        Rating += (Math.Sign(SignAxis5Ref) == Math.Sign(SignAxis5)) ? 0 : Priority2; // Sign of flip
                    }
                    Rating += Math.Abs(_ReferenceConfig.Cf6 - ThisConfigdata.ConfigurationData.Cf6);

                    ThisConfigdata.Rating = Rating;
                }
            }

            ConfigurationDatas.Sort();

            for (int n = 0; n < ConfigurationDatas.Count; n++)
            {
                ConfigurationDatas[n].InitialConfig = (ConfigurationDatas[n].ConfigurationData.ToString() == _InitialConfig.ToString());
                ConfigurationDatas[n].Index = n;
                ConfigurationDatas[n].AddedToList = false;
            }
        }

        /// <summary>
        /// Sorts the configuration datas list.
        /// </summary>
        public void SortConfigurationDatasList()
        {
            ConfigurationDatas.Sort();

            for (int n = 0; n < ConfigurationDatas.Count; n++)
            {
                ConfigurationDatas[n].InitialConfig = (ConfigurationDatas[n].ConfigurationData.ToString() == _InitialConfig.ToString());
                ConfigurationDatas[n].Index = n;
                ConfigurationDatas[n].AddedToList = false;
            }
        }

        private int CfxWithoutAxis5(int Cfx, out int SignAxis5)
        {
            SignAxis5 = 1;
            int cfx = Cfx;

            switch (Cfx)
            {
                case 1:
                    SignAxis5 = -1;
                    cfx = 0;
                    break;
                case 3:
                    SignAxis5 = -1;
                    cfx = 2;
                    break;
                case 5:
                    SignAxis5 = -1;
                    cfx = 4;
                    break;
                case 7:
                    SignAxis5 = -1;
                    cfx = 6;
                    break;
            }

            return cfx;
        }

        /// <summary>
        /// Gets the solution list.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public List<string> GetSolutionList()
        {
            int IndexConfig = IndexInitialConfig;

            List<string> ConfigList = new List<string>();

            for (int i = 0; i < ConfigurationDatas.Count; i++)
            {
                if (i == IndexConfig)
                {
                    ConfigurationDatas[i].InitialConfig = true;
                }
                ConfigList.Add(ConfigurationDatas[i].ToString());
            }

            return ConfigList;
        }

        /// <summary>
        /// Gets the valid solution list.
        /// </summary>
        /// <returns>List&lt;System.String&gt;.</returns>
        public List<string> GetValidSolutionList()
        {
            int IndexConfig = IndexInitialConfig;

            List<string> ConfigList = new List<string>();

            for (int i = 0; i < ConfigurationDatas.Count; i++)
            {
                if (i == IndexConfig)
                {
                    ConfigurationDatas[i].InitialConfig = true;
                    ConfigList.Add(ConfigurationDatas[i].ToString());
                }
                else if (!ConfigurationDatas[i].InvalidForSection)
                {
                    ConfigList.Add(ConfigurationDatas[i].ToString());
                }
            }

            return ConfigList;
        }

        /// <summary>
        /// Marks the initial configuration item.
        /// </summary>
        public void MarkInitialConfigItem()
        {
            for (int i = 0; i < ConfigurationDatas.Count; i++)
            {
                ConfigurationDatas[i].InitialConfig = (ConfigurationDatas[i].ConfigurationData.ToString() == _InitialConfig.ToString());
                ConfigurationDatas[i].AddedToList = false;
                ConfigurationDatas[i].Index = i;
            }
        }

        /// <summary>
        /// Gets the index initial configuration.
        /// </summary>
        /// <value>The index initial configuration.</value>
        public int IndexInitialConfig
        {
            get
            {
                for (int i = 0; i < ConfigurationDatas.Count; i++)
                {
                    if (ConfigurationDatas[i].ConfigurationData.ToString() == _InitialConfig.ToString())
                    {
                        return i;
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Initials the configuration.
        /// </summary>
        /// <returns>PpConfigurationSolution.</returns>
        public PpConfigurationSolution InitialConfig()
        {
            return ConfigurationDatas[IndexInitialConfig];
        }

        /// <summary>
        /// Gets the initial configuration data.
        /// </summary>
        /// <returns>ConfigurationData.</returns>
        public ConfigurationData GetInitialConfigurationData()
        {
            return ConfigurationDatas[IndexInitialConfig].ConfigurationData;
        }

        /// <summary>
        /// Gets the new configuration data.
        /// </summary>
        /// <returns>ConfigurationData.</returns>
        public ConfigurationData GetNewConfigurationData()
        {
            return ConfigurationDatas[IndexNewConfig].ConfigurationData;
        }

        /// <summary>
        /// Updates the index new configuration.
        /// </summary>
        /// <param name="NewConfig">The new configuration.</param>
        public void UpdateIndexNewConfig(string NewConfig)
        {
            for (int i = 0; i < ConfigurationDatas.Count; i++)
            {
                if (ConfigurationDatas[i].ToString() == NewConfig)
                {
                    IndexNewConfig = i;
                    break;
                }
            }
        }

        /// <summary>
        /// Gets the configuration data string.
        /// </summary>
        /// <param name="ConfigurationDataString">The configuration data string.</param>
        /// <returns>ConfigurationData.</returns>
        public ConfigurationData GetConfigurationDataByConfigurationDataString(string ConfigurationDataString)
        {
            for (int i = 0; i < ConfigurationDatas.Count; i++)
            {
                if (ConfigurationDatas[i].ToString() == ConfigurationDataString)
                {
                    return ConfigurationDatas[i].ConfigurationData;
                }
            }
            return default(ConfigurationData);
        }
    }

    #region ConfigurationSolutionList

    /// <summary>
    /// Class ConfigurationSolutionList.
    /// </summary>
    /// <seealso cref="System.Collections.ICollection" />
    public class ConfigurationSolutionList : System.Collections.ICollection
    {
        /// <summary>
        /// The list
        /// </summary>
        private System.Collections.ArrayList List = new System.Collections.ArrayList();

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public Int32 Count
        {
            get
            {
                return List.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is synchronized.
        /// </summary>
        /// <value><c>true</c> if this instance is synchronized; otherwise, <c>false</c>.</value>
        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the synchronize root.
        /// </summary>
        /// <value>The synchronize root.</value>
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Copies to.
        /// </summary>
        /// <param name="array">The array.</param>
        /// <param name="index">The index.</param>
        public void CopyTo(Array array, int index)
        {
            List.CopyTo(array, index);
        }

        /// <summary>
        /// Gets the enumerator.
        /// </summary>
        /// <returns>System.Collections.IEnumerator.</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return List.GetEnumerator();
        }

        /// <summary>
        /// Gets the <see cref="PpConfigurationSolution"/> at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <value>The <see cref="PpConfigurationSolution"/>.</value>
        public PpConfigurationSolution this[int index]
        {
            get
            {
                return ((PpConfigurationSolution)(List[index]));
            }
        }

        /// <summary>
        /// Adds the specified new pp configuration data.
        /// </summary>
        /// <param name="NewPpConfigurationData">The new pp configuration data.</param>
        public void Add(PpConfigurationSolution NewPpConfigurationData)
        {
            List.Add(NewPpConfigurationData);
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            List.Clear();
        }

        /// <summary>
        /// Sorts this instance.
        /// </summary>
        public void Sort()
        {
            List.Sort();
        }
    }

    /// <summary>
    /// Class PpConfigurationSolution.
    /// </summary>
    /// <seealso cref="System.IComparable" />
    public class PpConfigurationSolution : IComparable
    {
        /// <summary>
        /// The configdata
        /// </summary>
        private ConfigurationData _Configdata;

        /// <summary>
        /// The vr
        /// </summary>
        private bool _VR;

        /// <summary>
        /// Gets or sets the rating.
        /// </summary>
        /// <value>The rating.</value>
        public int Rating { get; set; }

        /// <summary>
        /// Gets or sets the initial configuration.
        /// </summary>
        /// <value>The initial configuration.</value>
        public bool InitialConfig { get; set; }

        /// <summary>
        /// Gets or sets the index.
        /// </summary>
        /// <value>The index.</value>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the added to list.
        /// </summary>
        /// <value>The added to list.</value>
        public bool AddedToList { get; set; }

        /// <summary>
        /// Gets or sets the index of the failed on segment.
        /// </summary>
        /// <value>The index of the failed on segment.</value>
        public int FailedOnSegment { get; set; } = -1;

        /// <summary>
        /// Gets or sets the segment target datas.
        /// </summary>
        /// <value>The segment target datas.</value>
        public List<AnimationSegmentTargetData> SegmentTargetDatas { get; set; } = new List<AnimationSegmentTargetData>();

        /// <summary>
        /// Initializes a new instance of the <see cref="PpConfigurationSolution"/> class.
        /// </summary>
        /// <param name="Configdata">The configdata.</param>
        public PpConfigurationSolution(ConfigurationData Configdata)
        {
            this._Configdata = Configdata;
            this._VR = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PpConfigurationSolution"/> class.
        /// </summary>
        /// <param name="Configdata">The configdata.</param>
        /// <param name="OnVR">if set to <c>true</c> [on vr].</param>
        public PpConfigurationSolution(ConfigurationData Configdata, bool OnVR)
        {
            this._Configdata = Configdata;
            this._VR = OnVR;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is valid for section.
        /// </summary>
        /// <value><c>true</c> if this instance is valid for section; otherwise, <c>false</c>.</value>
        public bool ValidForSection
        {
            get
            {
                if (FailedOnSegment == -1 && SegmentTargetDatas.Count > 1)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is invalid for section.
        /// </summary>
        /// <value><c>true</c> if this instance is invalid for section; otherwise, <c>false</c>.</value>
        public bool InvalidForSection
        {
            get
            {
                if (FailedOnSegment >= 0)
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Gets the configuration data.
        /// </summary>
        /// <value>The configuration data.</value>
        public ConfigurationData ConfigurationData
        {
            get { return _Configdata; }
        }

        /// <summary>
        /// Adds the segment target data.
        /// </summary>
        /// <param name="SegmentTargetData">The segment target data.</param>
        public void AddSegmentTargetData(AnimationSegmentTargetData SegmentTargetData)
        {
            this.SegmentTargetDatas.Add(SegmentTargetData);
        }

        /// <summary>
        /// Sets the index of the not valid for process segment.
        /// </summary>
        /// <param name="FailedOnSegment">The failed on segment.</param>
        public void SetNotValidForProcessSegment(int FailedOnSegment)
        {
            this.FailedOnSegment = FailedOnSegment;
        }

        /// <summary>
        /// Gets the configuration rating.
        /// </summary>
        /// <returns>System.Int32.</returns>
        public int GetConfigRating()
        {
            if (FailedOnSegment < 0)
            {
                return Rating;
            }
            return Rating + 100000000;
        }

        /// <summary>
        /// Compares to.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>System.Int32.</returns>
        public int CompareTo(object obj)
        {
            PpConfigurationSolution ThisConfigSolution = obj as PpConfigurationSolution;

            if (ThisConfigSolution.GetConfigRating() < GetConfigRating())
                return 1;

            if (ThisConfigSolution.GetConfigRating() > GetConfigRating())
                return -1;

            else
                return 0;
        }

        /// <summary>
        /// Bases the configuration equals.
        /// </summary>
        /// <param name="Item2">The item2.</param>
        /// <returns><c>true</c> if Equal, <c>false</c> otherwise.</returns>
        public bool BaseConfigEquals(PpConfigurationSolution Item2)
        {
            if (ConfigurationData.Cf1 != Item2.ConfigurationData.Cf1) { return false; }
            if (ConfigurationData.Cf4 != Item2.ConfigurationData.Cf4) { return false; }
            if (ConfigurationData.Cfx != Item2.ConfigurationData.Cfx) { return false; }

            return true;
        }
        
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return ToString(false);
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <param name="ExcludeCf6">if set to <c>true</c> [exclude cf6].</param>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public string ToString(bool ExcludeCf6)
        {
            double[] Jval = _Configdata.GetJointValues();

            string s0 = "  :  ";
            string s2 = SignAxis5(_Configdata.Cfx) >= 0 ? "  (+) " : "  (-)  ";
            string IndicatorText = "";

            if (InvalidForSection && InitialConfig)
            {
                IndicatorText = _VR ? "?> " : "<? ";
            }
            else if (InvalidForSection)
            {
                IndicatorText = _VR ? "? " : " ?";
            }
            else if (InitialConfig)
            {
                IndicatorText = _VR ? "> " : " <";
            }
            string s1 = _Configdata.Cfx.ToString() + "   " + _Configdata.Cf1.ToString();
            string s3 = _Configdata.Cf4.ToString() + s2;
            if (!ExcludeCf6)
                s3 += _Configdata.Cf6.ToString();

            return _VR ? IndicatorText + s1 + s0 + s3 : s1 + s0 + s3 + IndicatorText;
        }

        /// <summary>
        /// Gets the joint values as display string.
        /// </summary>
        /// <returns>System.String.</returns>
        public string GetJointValuesAsDisplayString()
        {
            string s0 = "[ ";
            string s1 = " ";
            double[] jointValues = _Configdata.GetJointValues();

            if (jointValues.Length == 7)
            {
                s0 += s1 + ConvertToDeg(jointValues[0], 0).ToString();
                s1 = ", ";
                s0 += s1 + ConvertToDeg(jointValues[1], 0).ToString();
                s0 += s1 + ConvertToDeg(jointValues[3], 0).ToString();
                s0 += s1 + ConvertToDeg(jointValues[4], 0).ToString();
                s0 += s1 + ConvertToDeg(jointValues[5], 0).ToString();
                s0 += s1 + ConvertToDeg(jointValues[6], 0).ToString();
                s0 += s1 + ConvertToDeg(jointValues[2], 0).ToString();
                s0 += " ]";
            }
            else
            {
                for (int i = 0; i < jointValues.Length; ++i)
                {
                    s0 += s1 + ConvertToDeg(jointValues[i], 0).ToString();
                    s1 = ", ";
                }
                s0 += " ]";
            }
            return s0;
        }

        /// <summary>
        /// Converts to degrees.
        /// </summary>
        /// <param name="Value">The value.</param>
        /// <param name="decimals">The decimals.</param>
        /// <returns>System.Double.</returns>
        private double ConvertToDeg(double Value, int decimals)
        {
            return Math.Round((Value * 180) / Math.PI, decimals);
        }

        /// <summary>
        /// Menus the label.
        /// </summary>
        /// <returns>System.String.</returns>
        public string MenuLabel()
        {
            double[] Jval = _Configdata.GetJointValues();

            string s0 = "   ";
            string s2 = SignAxis5(_Configdata.Cfx) >= 0 ? "  (+) " : "  (-)  ";
            string s1 = _Configdata.Cfx.ToString() + "  " + _Configdata.Cf1.ToString();
            string s3 = _Configdata.Cf4.ToString() + s2 + _Configdata.Cf6.ToString();
            return s1 + s0 + s3;
        }

        /// <summary>
        /// Angles the in degrees.
        /// </summary>
        /// <param name="angle">The angle.</param>
        /// <returns>System.String.</returns>
        private static string AngleInDeg(double angle)
        {
            return Math.Round((angle * 180) / Math.PI, 0).ToString();
        }

        /// <summary>
        /// Signs the axis5.
        /// </summary>
        /// <param name="Cfx">The CFX.</param>
        /// <returns>System.Int32.</returns>
        private int SignAxis5(int Cfx)
        {
            int SignAxis5 = 1;
            switch (Cfx)
            {
                case 1:
                    SignAxis5 = -1;
                    break;
                case 3:
                    SignAxis5 = -1;
                    break;
                case 5:
                    SignAxis5 = -1;
                    break;
                case 7:
                    SignAxis5 = -1;
                    break;
            }

            return SignAxis5;
        }
    }
    #endregion
}
