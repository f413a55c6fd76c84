using DRAVEVIO.Robotics.RobotStudio;
using System.Collections.Generic;



namespace DRAVEVIO.Robotics.RobotStudioArc.VR.VrModes.Tools
{
    /// <summary>
    /// Static Class to Provide Access to selected Data Lists
    /// </summary>
    public static class VrDataList
    {


        #region Configuration Selector

        /// <summary>
        /// Static Class For the configuration List on Pose PopUps
        /// </summary>
        public static class ConfigurationSelector
        {

            /// <summary>
            /// Get selected name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtName()
            {
                return ConfigurationSelector.Names[ConfigurationSelector.NamesListIndex];
            }


            /// <summary>
            /// Get selected display name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtDisplayName()
            {
                return ConfigurationSelector.DisplayNames[ConfigurationSelector.NamesListIndex];
            }


            /// <summary>
            /// Set index on known name
            /// </summary>
            /// <param name="Name"></param>
            public static void SetListIndexByName(string Name)
            {
                if (ConfigurationSelector.Names.Contains(Name))
                {
                    ConfigurationSelector.NamesListIndex = ConfigurationSelector.Names.IndexOf(Name);
                }
            }


            /// <summary>
            /// Names
            /// </summary>
            public static List<string> Names = new List<string>();


            /// <summary>
            /// Display Names
            /// </summary>
            public static List<string> DisplayNames = new List<string>();


            /// <summary>
            /// Current index integer
            /// </summary>
            public static int NamesListIndex { get; set; } = 0;


            /// <summary>
            /// Flag to indicate if the selected value has been updated
            /// </summary>
            public static bool Updated
            {
                get
                {
                    if (ConfigurationSelector._NamesListIndexLast == -1)
                        return false;

                    return ConfigurationSelector._NamesListIndexLast != ConfigurationSelector.NamesListIndex;
                }
                set
                {
                    if (value == true)
                    {
                        ConfigurationSelector._NamesListIndexLast = -1;
                    }
                    else
                    {
                        ConfigurationSelector._NamesListIndexLast = ConfigurationSelector.NamesListIndex;
                    }
                }
            }

            /// <summary>
            /// Initialize List can be called at VR setup to set a new set of
            /// names or update to re - select current name
            /// </summary>
            /// <param name="NameList">New List of Names in source list</param>
            /// <param name="SelectedName">Key Name currently selected in main list</param>
            public static void Init(List<string> NameList, string SelectedName)
            {
                int MaxLength = 30;

                ConfigurationSelector.Names = NameList;

                // Clear Display list
                ConfigurationSelector.DisplayNames.Clear();

                // Set Current Index to -1 ( lost at this point )
                ConfigurationSelector.NamesListIndex = -1;

                for (int i = 0; i < ConfigurationSelector.Names.Count; i++)
                {
                    // Make Display name max leng
                    if (ConfigurationSelector.Names[i].Length > MaxLength)
                    {
                        ConfigurationSelector.DisplayNames.Add(ConfigurationSelector.Names[i].Substring(0, MaxLength).Trim());
                    }
                    else
                    {
                        ConfigurationSelector.DisplayNames.Add(ConfigurationSelector.Names[i].Trim()); 
                    }

                    if (ConfigurationSelector.Names[i] == SelectedName)
                    {
                        ConfigurationSelector.NamesListIndex = ConfigurationSelector.DisplayNames.Count - 1;
                    }
                }


                if (ConfigurationSelector.NamesListIndex >= (ConfigurationSelector.DisplayNames.Count) || ConfigurationSelector.NamesListIndex == -1)
                {
                    ConfigurationSelector.NamesListIndex = ConfigurationSelector.DisplayNames.Count - 1;
                }
                ConfigurationSelector._NamesListIndexLast = ConfigurationSelector.NamesListIndex;

            }

            #region Private


            /// <summary>
            /// Internal Integer to detect changes to selected index
            /// </summary>
            private static int _NamesListIndexLast = -1;
            #endregion
        }
        #endregion

        #region Mechanism Selector
        /// <summary>
        /// Static Class For the Machanism List on Pose PopUps
        /// </summary>
        public static class MechanismSelector
        {

            /// <summary>
            /// Get selected name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtName()
            {
                return MechanismSelector.Names[MechanismSelector.NamesListIndex];
            }


            /// <summary>
            /// Get selected display name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtDisplayName()
            {
                return MechanismSelector.DisplayNames[MechanismSelector.NamesListIndex];
            }


            /// <summary>
            /// Set index on known name
            /// </summary>
            /// <param name="Name"></param>
            public static void SetListIndexByName(string Name)
            {
                if (MechanismSelector.Names.Contains(Name))
                {
                    MechanismSelector.NamesListIndex = MechanismSelector.Names.IndexOf(Name);
                }
            }


            /// <summary>
            /// Names
            /// </summary>
            public static List<string> Names = new List<string>();


            /// <summary>
            /// Display Names
            /// </summary>
            public static List<string> DisplayNames = new List<string>();


            /// <summary>
            /// Current index integer
            /// </summary>
            public static int NamesListIndex { get; set; } = 0;


            /// <summary>
            /// Flag to indicate if the selected value has been updated
            /// </summary>
            public static bool Updated
            {
                get
                {
                    if (MechanismSelector._NamesListIndexLast == -1)
                        return false;

                    return MechanismSelector._NamesListIndexLast != MechanismSelector.NamesListIndex;
                }
                set
                {
                    if (value == true)
                    {
                        MechanismSelector._NamesListIndexLast = -1;
                    }
                    else
                    {
                        MechanismSelector._NamesListIndexLast = MechanismSelector.NamesListIndex;
                    }
                }
            }

            /// <summary>
            /// Initialize List can be called at VR setup to set a new set of
            /// names or update to re - select current name
            /// </summary>
            /// <param name="NameList">New List of Names in source list</param>
            /// <param name="SelectedName">Key Name currently selected in main list</param>
            public static void Init(List<string> NameList, string SelectedName)
            {
                int MaxLength = 20;

                MechanismSelector.Names = NameList;

                // Clear Display list
                MechanismSelector.DisplayNames.Clear();

                // Set Current Index to -1 ( lost at this point )
                MechanismSelector.NamesListIndex = -1;

                for (int i = 0; i < MechanismSelector.Names.Count; i++)
                {
                    // Make Display name max leng
                    if (MechanismSelector.Names[i].Length > MaxLength)
                    {
                        MechanismSelector.DisplayNames.Add(MechanismSelector.Names[i].Substring(0, MaxLength).Trim());
                    }
                    else
                    {
                        MechanismSelector.DisplayNames.Add(MechanismSelector.Names[i].Trim());
                    }

                    if (MechanismSelector.Names[i] == SelectedName)
                    {
                        MechanismSelector.NamesListIndex = MechanismSelector.DisplayNames.Count - 1;
                    }
                }


                if (MechanismSelector.NamesListIndex >= (MechanismSelector.DisplayNames.Count) || MechanismSelector.NamesListIndex == -1)
                {
                    MechanismSelector.NamesListIndex = MechanismSelector.DisplayNames.Count - 1;
                }
                MechanismSelector._NamesListIndexLast = MechanismSelector.NamesListIndex;

            }

            #region Private


            /// <summary>
            /// Internal Integer to detect changes to selected index
            /// </summary>
            private static int _NamesListIndexLast = -1;
            #endregion
        }
        #endregion

        #region Process Template Selector

        /// <summary>
        /// Static Class For the ProcessTemplate List on Pose PopUps
        /// </summary>
        public static class ProcessTemplateSelector
        {

            /// <summary>
            /// Get selected name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtName()
            {
                return ProcessTemplateSelector.Names[ProcessTemplateSelector.NamesListIndex];
            }


            /// <summary>
            /// Get selected display name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtDisplayName()
            {
                return ProcessTemplateSelector.DisplayNames[ProcessTemplateSelector.NamesListIndex];
            }


            /// <summary>
            /// Set index on known name
            /// </summary>
            /// <param name="Name"></param>
            public static void SetListIndexByName(string Name)
            {
                if (ProcessTemplateSelector.Names.Contains(Name))
                {
                    ProcessTemplateSelector.NamesListIndex = ProcessTemplateSelector.Names.IndexOf(Name);
                }
            }


            /// <summary>
            /// Names
            /// </summary>
            public static List<string> Names = new List<string>();


            /// <summary>
            /// Display Names
            /// </summary>
            public static List<string> DisplayNames = new List<string>();


            /// <summary>
            /// Current index integer
            /// </summary>
            public static int NamesListIndex { get; set; } = 0;


            /// <summary>
            /// Flag to indicate if the selected value has been updated
            /// </summary>
            public static bool Updated
            {
                get
                {


                    return ProcessTemplateSelector._NamesListIndexLast != ProcessTemplateSelector.NamesListIndex;
                }
                set
                {
                    if (value == true)
                    {
                        ProcessTemplateSelector._NamesListIndexLast = -1;
                    }
                    else
                    {
                        ProcessTemplateSelector._NamesListIndexLast = ProcessTemplateSelector.NamesListIndex;
                    }
                }
            }

            /// <summary>
            /// Initialize List can be called at VR setup to set a new set of
            /// names or update to re - select current name
            /// </summary>
            /// <param name="NameList">New List of Names in source list</param>
            /// <param name="SelectedName">Key Name currently selected in main list</param>
            /// <param name="DisplayList">List of names to display</param>
            public static void Init(List<string> NameList, string SelectedName, List<string> DisplayList)
            {
                int MaxLength = 30;

                ProcessTemplateSelector.Names = NameList;

                // Clear Display list
                ProcessTemplateSelector.DisplayNames.Clear();

                // Set Current Index to -1 ( lost at this point )
                ProcessTemplateSelector.NamesListIndex = -1;

                for (int i = 0; i < ProcessTemplateSelector.Names.Count; i++)
                {
                    // Make Display name max leng
                    if (DisplayList[i].Length > MaxLength)
                    {
                        ProcessTemplateSelector.DisplayNames.Add(DisplayList[i].Substring(0, MaxLength).Trim());
                    }
                    else
                    {
                        ProcessTemplateSelector.DisplayNames.Add(DisplayList[i].Trim());
                    }

                    if (ProcessTemplateSelector.Names[i] == SelectedName)
                    {
                        ProcessTemplateSelector.NamesListIndex = ProcessTemplateSelector.DisplayNames.Count - 1;
                    }
                }


                if (ProcessTemplateSelector.NamesListIndex >= (ProcessTemplateSelector.DisplayNames.Count) || ProcessTemplateSelector.NamesListIndex == -1)
                {
                    ProcessTemplateSelector.NamesListIndex = ProcessTemplateSelector.DisplayNames.Count - 1;
                }
                ProcessTemplateSelector._NamesListIndexLast = ProcessTemplateSelector.NamesListIndex;

            }

            #region Private


            /// <summary>
            /// Internal Integer to detect changes to selected index
            /// </summary>
            private static int _NamesListIndexLast = -1;
            #endregion

        }
        #endregion

        #region Air Inst Template Selector

        /// <summary>
        /// Static Class For the AirInst List on Pose PopUps
        /// </summary>
        public static class AirInstTemplateSelector
        {

            /// <summary>
            /// Get selected name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtName()
            {
                return AirInstTemplateSelector.Names[AirInstTemplateSelector.NamesListIndex];
            }


            /// <summary>
            /// Get selected display name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtDisplayName()
            {
                return AirInstTemplateSelector.DisplayNames[AirInstTemplateSelector.NamesListIndex];
            }


            /// <summary>
            /// Set index on known name
            /// </summary>
            /// <param name="Name"></param>
            public static void SetListIndexByName(string Name)
            {
                if (AirInstTemplateSelector.Names.Contains(Name))
                {
                    AirInstTemplateSelector.NamesListIndex = AirInstTemplateSelector.Names.IndexOf(Name);
                }
            }


            /// <summary>
            /// Names
            /// </summary>
            public static List<string> Names = new List<string>();


            /// <summary>
            /// Display Names
            /// </summary>
            public static List<string> DisplayNames = new List<string>();


            /// <summary>
            /// Current index integer
            /// </summary>
            public static int NamesListIndex { get; set; } = 0;


            /// <summary>
            /// Flag to indicate if the selected value has been updated
            /// </summary>
            public static bool Updated
            {
                get
                {


                    return AirInstTemplateSelector._NamesListIndexLast != AirInstTemplateSelector.NamesListIndex;
                }
                set
                {
                    if (value == true)
                    {
                        AirInstTemplateSelector._NamesListIndexLast = -1;
                    }
                    else
                    {
                        AirInstTemplateSelector._NamesListIndexLast = AirInstTemplateSelector.NamesListIndex;
                    }
                }
            }

            /// <summary>
            /// Initialize List can be called at VR setup to set a new set of
            /// names or update to re - select current name
            /// </summary>
            /// <param name="NameList">New List of Names in source list</param>
            /// <param name="SelectedName">Key Name currently selected in main list</param>
            public static void Init(List<string> NameList, string SelectedName)
            {
                int MaxLength = 30;

                AirInstTemplateSelector.Names = NameList;

                // Clear Display list
                AirInstTemplateSelector.DisplayNames.Clear();

                // Set Current Index to -1 ( lost at this point )
                AirInstTemplateSelector.NamesListIndex = -1;

                for (int i = 0; i < AirInstTemplateSelector.Names.Count; i++)
                {
                    // Make Display name max leng
                    if (AirInstTemplateSelector.Names[i].Length > MaxLength)
                    {
                        AirInstTemplateSelector.DisplayNames.Add(AirInstTemplateSelector.Names[i].Substring(0, MaxLength).Trim());
                    }
                    else
                    {
                        AirInstTemplateSelector.DisplayNames.Add(AirInstTemplateSelector.Names[i].Trim());
                    }

                    if (AirInstTemplateSelector.Names[i] == SelectedName)
                    {
                        AirInstTemplateSelector.NamesListIndex = AirInstTemplateSelector.DisplayNames.Count - 1;
                    }
                }


                if (AirInstTemplateSelector.NamesListIndex >= (AirInstTemplateSelector.DisplayNames.Count) || AirInstTemplateSelector.NamesListIndex == -1)
                {
                    AirInstTemplateSelector.NamesListIndex = AirInstTemplateSelector.DisplayNames.Count - 1;
                }
                AirInstTemplateSelector._NamesListIndexLast = AirInstTemplateSelector.NamesListIndex;

            }

            #region Private


            /// <summary>
            /// Internal Integer to detect changes to selected index
            /// </summary>
            private static int _NamesListIndexLast = -1;
            #endregion
        }
        #endregion

        #region Speed Data Selector
        /// <summary>
        /// Static Class For the speed data List on Pose PopUps
        /// </summary>
        public static class SpeedDataSelector
        {

            /// <summary>
            /// Get selected name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtName()
            {
                return SpeedDataSelector.Names[SpeedDataSelector.NamesListIndex];
            }


            /// <summary>
            /// Get selected display name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtDisplayName()
            {
                return SpeedDataSelector.DisplayNames[SpeedDataSelector.NamesListIndex];
            }


            /// <summary>
            /// Set index on known name
            /// </summary>
            /// <param name="Name"></param>
            public static void SetListIndexByName(string Name)
            {
                if (SpeedDataSelector.Names.Contains(Name))
                {
                    SpeedDataSelector.NamesListIndex = SpeedDataSelector.Names.IndexOf(Name);
                    SpeedDataSelector._NamesListIndexLast = SpeedDataSelector.NamesListIndex;
                }
            }


            /// <summary>
            /// Names
            /// </summary>
            public static List<string> Names = new List<string>();


            /// <summary>
            /// Display Names
            /// </summary>
            public static List<string> DisplayNames = new List<string>();


            /// <summary>
            /// Current index integer
            /// </summary>
            public static int NamesListIndex { get; set; } = 0;


            /// <summary>
            /// Flag to indicate if the selected value has been updated
            /// </summary>
            public static bool Updated
            {
                get
                {
                    return SpeedDataSelector._NamesListIndexLast != SpeedDataSelector.NamesListIndex;
                }
                set
                {
                    if (value == true)
                    {
                        SpeedDataSelector._NamesListIndexLast = -1;
                    }
                    else
                    {
                        SpeedDataSelector._NamesListIndexLast = SpeedDataSelector.NamesListIndex;
                    }
                }
            }

            /// <summary>
            /// Initialize List can be called at VR setup to set a new set of
            /// names or update to re - select current name
            /// </summary>
            /// <param name="NameList">New List of Names in source list</param>
            /// <param name="SelectedName">Key Name currently selected in main list</param>
            public static void Init(List<string> NameList, string SelectedName)
            {
                int MaxLength = 30;

                SpeedDataSelector.Names = NameList;

                // Clear Display list
                SpeedDataSelector.DisplayNames.Clear();

                // Set Current Index to -1 ( lost at this point )
                SpeedDataSelector.NamesListIndex = -1;

                for (int i = 0; i < SpeedDataSelector.Names.Count; i++)
                {
                    // Make Display name max leng
                    if (SpeedDataSelector.Names[i].Length > MaxLength)
                    {
                        SpeedDataSelector.DisplayNames.Add(SpeedDataSelector.Names[i].Substring(0, MaxLength).Trim());
                    }
                    else
                    {
                        SpeedDataSelector.DisplayNames.Add(SpeedDataSelector.Names[i].Trim());
                    }

                    if (SpeedDataSelector.Names[i] == SelectedName)
                    {
                        SpeedDataSelector.NamesListIndex = SpeedDataSelector.DisplayNames.Count - 1;
                    }
                }


                if (SpeedDataSelector.NamesListIndex >= (SpeedDataSelector.DisplayNames.Count) || SpeedDataSelector.NamesListIndex == -1)
                {
                    SpeedDataSelector.NamesListIndex = SpeedDataSelector.DisplayNames.Count - 1;
                }
                SpeedDataSelector._NamesListIndexLast = SpeedDataSelector.NamesListIndex;

            }

            #region Private


            /// <summary>
            /// Internal Integer to detect changes to selected index
            /// </summary>
            private static int _NamesListIndexLast = -1;
            #endregion
        }
        #endregion

        #region Zone Data Selector
        /// <summary>
        /// Static Class For the zone data List on Pose PopUps
        /// </summary>
        public static class ZoneDataSelector
        {

            /// <summary>
            /// Get selected name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtName()
            {
                return ZoneDataSelector.Names[ZoneDataSelector.NamesListIndex];
            }


            /// <summary>
            /// Get selected display name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtDisplayName()
            {
                return ZoneDataSelector.DisplayNames[ZoneDataSelector.NamesListIndex];
            }


            /// <summary>
            /// Set index on known name
            /// </summary>
            /// <param name="Name"></param>
            public static void SetListIndexByName(string Name)
            {
                if (ZoneDataSelector.Names.Contains(Name))
                {
                    ZoneDataSelector.NamesListIndex = ZoneDataSelector.Names.IndexOf(Name);
                    ZoneDataSelector._NamesListIndexLast = ZoneDataSelector.NamesListIndex;
                }
            }


            /// <summary>
            /// Names
            /// </summary>
            public static List<string> Names = new List<string>();


            /// <summary>
            /// Display Names
            /// </summary>
            public static List<string> DisplayNames = new List<string>();


            /// <summary>
            /// Current index integer
            /// </summary>
            public static int NamesListIndex { get; set; } = 0;


            /// <summary>
            /// Flag to indicate if the selected value has been updated
            /// </summary>
            public static bool Updated
            {
                get
                {
                    return ZoneDataSelector._NamesListIndexLast != ZoneDataSelector.NamesListIndex;
                }
                set
                {
                    if (value == true)
                    {
                        ZoneDataSelector._NamesListIndexLast = -1;
                    }
                    else
                    {
                        ZoneDataSelector._NamesListIndexLast = ZoneDataSelector.NamesListIndex;
                    }
                }
            }

            /// <summary>
            /// Initialize List can be called at VR setup to set a new set of
            /// names or update to re - select current name
            /// </summary>
            /// <param name="NameList">New List of Names in source list</param>
            /// <param name="SelectedName">Key Name currently selected in main list</param>
            public static void Init(List<string> NameList, string SelectedName)
            {
                int MaxLength = 20;

                ZoneDataSelector.Names = NameList;

                // Clear Display list
                ZoneDataSelector.DisplayNames.Clear();

                // Set Current Index to -1 ( lost at this point )
                ZoneDataSelector.NamesListIndex = -1;

                for (int i = 0; i < ZoneDataSelector.Names.Count; i++)
                {
                    // Make Display name max leng
                    if (ZoneDataSelector.Names[i].Length > MaxLength)
                    {
                        ZoneDataSelector.DisplayNames.Add(ZoneDataSelector.Names[i].Substring(0, MaxLength).Trim());
                    }
                    else
                    {
                        ZoneDataSelector.DisplayNames.Add(ZoneDataSelector.Names[i].Trim());
                    }

                    if (ZoneDataSelector.Names[i] == SelectedName)
                    {
                        ZoneDataSelector.NamesListIndex = ZoneDataSelector.DisplayNames.Count - 1;
                    }
                }


                if (ZoneDataSelector.NamesListIndex >= (ZoneDataSelector.DisplayNames.Count) || ZoneDataSelector.NamesListIndex == -1)
                {
                    ZoneDataSelector.NamesListIndex = ZoneDataSelector.DisplayNames.Count - 1;
                }
                ZoneDataSelector._NamesListIndexLast = ZoneDataSelector.NamesListIndex;

            }

            #region Private


            /// <summary>
            /// Internal Integer to detect changes to selected index
            /// </summary>
            private static int _NamesListIndexLast = -1;
            #endregion
        }
        #endregion

        #region VR Search Instruction Selector

        /// <summary>
        /// Static Class For the VR Search Instruction List on Pose PopUps
        /// </summary>
        public static class VrSearchInstTemplateSelector
        {

            /// <summary>
            /// Get selected name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtName()
            {
                return VrSearchInstTemplateSelector.Names[VrSearchInstTemplateSelector.NamesListIndex];
            }


            /// <summary>
            /// Get selected display name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtDisplayName()
            {
                return VrSearchInstTemplateSelector.DisplayNames[VrSearchInstTemplateSelector.NamesListIndex];
            }


            /// <summary>
            /// Set index on known name
            /// </summary>
            /// <param name="Name"></param>
            public static void SetListIndexByName(string Name)
            {
                if (VrSearchInstTemplateSelector.Names.Contains(Name))
                {
                    VrSearchInstTemplateSelector.NamesListIndex = VrSearchInstTemplateSelector.Names.IndexOf(Name);
                }
            }


            /// <summary>
            /// Names
            /// </summary>
            public static List<string> Names = new List<string>();


            /// <summary>
            /// Display Names
            /// </summary>
            public static List<string> DisplayNames = new List<string>();


            /// <summary>
            /// Current index integer
            /// </summary>
            public static int NamesListIndex { get; set; } = 0;


            /// <summary>
            /// Flag to indicate if the selected value has been updated
            /// </summary>
            public static bool Updated
            {
                get
                {


                    return VrSearchInstTemplateSelector._NamesListIndexLast != VrSearchInstTemplateSelector.NamesListIndex;
                }
                set
                {
                    if (value == true)
                    {
                        VrSearchInstTemplateSelector._NamesListIndexLast = -1;
                    }
                    else
                    {
                        VrSearchInstTemplateSelector._NamesListIndexLast = VrSearchInstTemplateSelector.NamesListIndex;
                    }
                }
            }

            /// <summary>
            /// Initialize List can be called at VR setup to set a new set of
            /// names or update to re - select current name
            /// </summary>
            /// <param name="NameList">New List of Names in source list</param>
            /// <param name="SelectedName">Key Name currently selected in main list</param>
            public static void Init(List<string> NameList, string SelectedName)
            {
                int MaxLength = 20;

                VrSearchInstTemplateSelector.Names = NameList;

                // Clear Display list
                VrSearchInstTemplateSelector.DisplayNames.Clear();

                // Set Current Index to -1 ( lost at this point )
                VrSearchInstTemplateSelector.NamesListIndex = -1;

                for (int i = 0; i < VrSearchInstTemplateSelector.Names.Count; i++)
                {
                    // Make Display name max leng
                    if (VrSearchInstTemplateSelector.Names[i].Length > MaxLength)
                    {
                        VrSearchInstTemplateSelector.DisplayNames.Add(VrSearchInstTemplateSelector.Names[i].Substring(0, MaxLength).Trim());
                    }
                    else
                    {
                        VrSearchInstTemplateSelector.DisplayNames.Add(VrSearchInstTemplateSelector.Names[i].Trim());
                    }

                    if (VrSearchInstTemplateSelector.Names[i] == SelectedName)
                    {
                        VrSearchInstTemplateSelector.NamesListIndex = VrSearchInstTemplateSelector.DisplayNames.Count - 1;
                    }
                }


                if (VrSearchInstTemplateSelector.NamesListIndex >= (VrSearchInstTemplateSelector.DisplayNames.Count) || VrSearchInstTemplateSelector.NamesListIndex == -1)
                {
                    VrSearchInstTemplateSelector.NamesListIndex = VrSearchInstTemplateSelector.DisplayNames.Count - 1;
                }
                VrSearchInstTemplateSelector._NamesListIndexLast = VrSearchInstTemplateSelector.NamesListIndex;

            }

            #region Private


            /// <summary>
            /// Internal Integer to detect changes to selected index
            /// </summary>
            private static int _NamesListIndexLast = -1;
            #endregion
        }
        #endregion

        #region Pose data Selector

        /// <summary>
        /// Static Class For the Pose Data List on Search PopUps
        /// </summary>
        public static class VrPoseDataSelector
        {

            /// <summary>
            /// Get selected name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtName()
            {
                return VrPoseDataSelector.Names[VrPoseDataSelector.NamesListIndex];
            }


            /// <summary>
            /// Get selected display name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtDisplayName()
            {
                return VrPoseDataSelector.DisplayNames[VrPoseDataSelector.NamesListIndex];
            }


            /// <summary>
            /// Set index on known name
            /// </summary>
            /// <param name="Name"></param>
            public static bool SetListIndexByName(string Name)
            {
                bool Result = false;

                if (VrPoseDataSelector.Names.Contains(Name))
                {
                    VrPoseDataSelector.NamesListIndex = VrPoseDataSelector.Names.IndexOf(Name);
                    VrPoseDataSelector._NamesListIndexLast = VrPoseDataSelector.NamesListIndex;
                    Result = true;
                }
                
                return Result;
            }


            /// <summary>
            /// Names
            /// </summary>
            public static List<string> Names = new List<string>();


            /// <summary>
            /// Display Names
            /// </summary>
            public static List<string> DisplayNames = new List<string>();


            /// <summary>
            /// Current index integer
            /// </summary>
            public static int NamesListIndex { get; set; } = 0;


            /// <summary>
            /// Flag to indicate if the selected value has been updated
            /// </summary>
            public static bool Updated
            {
                get
                {


                    return VrPoseDataSelector._NamesListIndexLast != VrPoseDataSelector.NamesListIndex;
                }
                set
                {
                    if (value == true)
                    {
                        VrPoseDataSelector._NamesListIndexLast = -1;
                    }
                    else
                    {
                        VrPoseDataSelector._NamesListIndexLast = VrPoseDataSelector.NamesListIndex;
                    }
                }
            }

            /// <summary>
            /// Initialize List can be called at VR setup to set a new set of
            /// names or update to re - select current name
            /// </summary>
            /// <param name="NameList">New List of Names in source list</param>
            /// <param name="SelectedName">Key Name currently selected in main list</param>
            public static void Init(List<string> NameList, string SelectedName)
            {
                int MaxLength = 20;

                VrPoseDataSelector.Names = NameList;

                // Clear Display list
                VrPoseDataSelector.DisplayNames.Clear();

                // Set Current Index to -1 ( lost at this point )
                VrPoseDataSelector.NamesListIndex = -1;

                for (int i = 0; i < VrPoseDataSelector.Names.Count; i++)
                {
                    // Make Display name max leng
                    if (VrPoseDataSelector.Names[i].Length > MaxLength)
                    {
                        VrPoseDataSelector.DisplayNames.Add(VrPoseDataSelector.Names[i].Substring(0, MaxLength).Trim());
                    }
                    else
                    {
                        VrPoseDataSelector.DisplayNames.Add(VrPoseDataSelector.Names[i].Trim());
                    }

                    if (VrPoseDataSelector.Names[i] == SelectedName)
                    {
                        VrPoseDataSelector.NamesListIndex = VrPoseDataSelector.DisplayNames.Count - 1;
                    }
                }


                if (VrPoseDataSelector.NamesListIndex >= (VrPoseDataSelector.DisplayNames.Count) || VrPoseDataSelector.NamesListIndex == -1)
                {
                    VrPoseDataSelector.NamesListIndex = VrPoseDataSelector.DisplayNames.Count - 1;
                }
                VrPoseDataSelector._NamesListIndexLast = VrPoseDataSelector.NamesListIndex;

            }

            #region Private


            /// <summary>
            /// Internal Integer to detect changes to selected index
            /// </summary>
            private static int _NamesListIndexLast = -1;
            #endregion
        }
        #endregion

        #region Search Distance Selector

        /// <summary>
        /// Static Class For the VR Search distance List on Search Distance PopUps
        /// </summary>
        public static class VrSearchDistanceSelector
        {

            /// <summary>
            /// Get selected name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtName()
            {
                return VrSearchDistanceSelector.Names[VrSearchDistanceSelector.NamesListIndex];
            }



            /// <summary>
            /// Get Selected Search distance
            /// </summary>
            /// <returns></returns>
            public static double GetSelectedSearchDistance()
            {
                double Result = 0;
                if (double.TryParse(VrSearchDistanceSelector.Names[VrSearchDistanceSelector.NamesListIndex], out Result) == true)
                {
                    return Result;
                }
                return 0.03;
            }


            /// <summary>
            /// Get selected display name
            /// </summary>
            /// <returns></returns>
            public static string GetSelectedtDisplayName()
            {
                return VrSearchDistanceSelector.DisplayNames[VrSearchDistanceSelector.NamesListIndex];
            }


            /// <summary>
            /// Set index on known name
            /// </summary>
            /// <param name="Name"></param>
            public static bool SetListIndexByName(string Name)
            {
                
                bool Result = false;

                if (VrSearchDistanceSelector.Names.Contains(Name))
                {
                    VrSearchDistanceSelector.NamesListIndex = VrSearchDistanceSelector.Names.IndexOf(Name);
                    VrSearchDistanceSelector._NamesListIndexLast = VrSearchDistanceSelector.NamesListIndex;
                    Result = true;
                }
                return Result;
            }


            /// <summary>
            /// Names
            /// </summary>
            public static List<string> Names = new List<string>();


            /// <summary>
            /// Display Names
            /// </summary>
            public static List<string> DisplayNames = new List<string>();


            /// <summary>
            /// Current index integer
            /// </summary>
            public static int NamesListIndex { get; set; } = 0;


            /// <summary>
            /// Flag to indicate if the selected value has been updated
            /// </summary>
            public static bool Updated
            {
                get
                {


                    return VrSearchDistanceSelector._NamesListIndexLast != VrSearchDistanceSelector.NamesListIndex;
                }
                set
                {
                    if (value == true)
                    {
                        VrSearchDistanceSelector._NamesListIndexLast = -1;
                    }
                    else
                    {
                        VrSearchDistanceSelector._NamesListIndexLast = VrSearchDistanceSelector.NamesListIndex;
                    }
                }
            }

            /// <summary>
            /// Initialize List can be called at VR setup to set a new set of
            /// names or update to re - select current name
            /// </summary>
            /// <param name="NameList">New List of Names in source list</param>
            /// <param name="SelectedName">Key Name currently selected in main list</param>
            public static void Init(List<string> NameList, string SelectedName)
            {
                int MaxLength = 20;

                VrSearchDistanceSelector.Names = NameList;

                // Clear Display list
                VrSearchDistanceSelector.DisplayNames.Clear();

                // Set Current Index to -1 ( lost at this point )
                VrSearchDistanceSelector.NamesListIndex = -1;

                for (int i = 0; i < VrSearchDistanceSelector.Names.Count; i++)
                {
                    // Make Display name max leng
                    if (VrSearchDistanceSelector.Names[i].Length > MaxLength)
                    {
                        VrSearchDistanceSelector.DisplayNames.Add(VrSearchDistanceSelector.Names[i].Substring(0, MaxLength).Trim());
                    }
                    else
                    {
                        VrSearchDistanceSelector.DisplayNames.Add(VrSearchDistanceSelector.Names[i].Trim());
                    }

                    if (VrSearchDistanceSelector.Names[i] == SelectedName)
                    {
                        VrSearchDistanceSelector.NamesListIndex = VrSearchDistanceSelector.DisplayNames.Count - 1;
                    }
                }


                if (VrSearchDistanceSelector.NamesListIndex >= (VrSearchDistanceSelector.DisplayNames.Count) || VrSearchDistanceSelector.NamesListIndex == -1)
                {
                    VrSearchDistanceSelector.NamesListIndex = VrSearchDistanceSelector.DisplayNames.Count - 1;
                }
                VrSearchDistanceSelector._NamesListIndexLast = VrSearchDistanceSelector.NamesListIndex;

            }

            #region Private


            /// <summary>
            /// Internal Integer to detect changes to selected index
            /// </summary>
            private static int _NamesListIndexLast = -1;
            #endregion
        }
        #endregion

    }
}
