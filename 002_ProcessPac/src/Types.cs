/*
 * Enumerations shared by ProcessPac code. PpInstructionType and PpSurfaceProfileType give each
 * member a separate bit but are not marked [Flags]. ProjectFileTypes is a [Flags] enum that
 * ShellOpenProjectDialog tests with bitwise AND.
 */
using System;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public enum PpInstructionType
    {
        Air = 0x0001,
        Search = 0x0002,
        SingleProc = 0x0004,
        Approach = 0x0008,
        Depart = 0x0010,
        ProcStart = 0x0020,
        ProcVia = 0x0040,
        ProcEnd = 0x0080,
        /// <summary>
        /// None has its own bit (0x0100) rather than zero.
        /// </summary>
        None = 0x0100,
        Move = 0x0200,
        LaserScanning = 0x0400,
        LaserCutting = 0x0800,
        Gluing = 0x1000
    }

    public enum PpSurfaceProfileType
    {
        Default = 0x0000,
        Fillet = 0x0001,
        Lap = 0x0002,
        VGrove = 0x0004,
        HVGrove = 0x0008,
        Corner = 0x0010,
        Butt = 0x0020,
        Edge = 0x0040,
        Surface = 0x0080
    }

    public enum PpToolDataType
    {
        Unknown = 0x0000,
        ProcessTool = 0x0001,
        SearchTool = 0x0002
    }

    public enum PpSearchType
    {
        Normal = 0,
        Grove = 1
    }

    /// <summary>
    /// The values are explicit and not consecutive, so new members need their own explicit numbers.
    /// </summary>
    public enum PpPathProcedureType
    {
        Unknown = 0,
        Part = 10,
        ProcessPath = 11,
        ServicePath = 14,
        SetupPath = 16,
        Student_MarkUpGroup = 17,
    }

    public enum SyncToModuleSetting
    {
        DefinedModule = 1,
        ProgramModule = 2,
        ProcDataModule = 3,
        CalibDataModule = 4
    }

    /// <summary>
    /// The bits may be combined, for example rsstn | mod, to allow several file types in one
    /// dialog.
    /// </summary>
    [Flags]
    public enum ProjectFileTypes
    {
        rsstn = 0x01,
        rslib = 0x02,
        rsxml = 0x04,
        rspag = 0x08,
        mod = 0x40,
        cfg = 0x80
    }
}
