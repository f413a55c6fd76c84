/*
 * Stores a sync-to-module choice on each generic data declaration as an integer attribute, and
 * compares two declarations by initial expression, module name and that choice.
 */
using DRAVEVIO.Robotics.RobotStudio.Stations;

namespace DRAVEVIO.Robotics.ProcessPac
{
    public static class RsGenericDataDeclarationPpExtenssion
    {
        private const string cKeySyncToModuleSetting = "ppKeySyncToModuleSetting";

        /// <summary>
        /// An attribute value of 0 is treated as unset and gives DefinedModule. Any other integer
        /// is cast to the enum without a range check.
        /// </summary>
        public static SyncToModuleSetting GetSyncToModuleSetting(this RsGenericDataDeclaration GenericDataDeclaration)
        {
            SyncToModuleSetting syncStyle = SyncToModuleSetting.DefinedModule;

            int syncStyleInt = ObjAttributes.ReadInt(GenericDataDeclaration, cKeySyncToModuleSetting);

            if (syncStyleInt != 0)
                syncStyle = (SyncToModuleSetting)syncStyleInt;

            return syncStyle;
        }

        public static void SetSyncToModuleSetting(this RsGenericDataDeclaration GenericDataDeclaration, SyncToModuleSetting Setting)
        {
            ObjAttributes.WriteInt(GenericDataDeclaration, cKeySyncToModuleSetting, (int)Setting);
        }

        /// <summary>
        /// Two declarations are equal when their initial expression and module name match exactly
        /// as strings and both resolve to the same sync setting. An unset attribute and an explicit
        /// DefinedModule therefore compare equal.
        /// </summary>
        public static bool IsEqual(this RsGenericDataDeclaration GenericDataDeclaration, RsGenericDataDeclaration Compare)
        {
            if (GenericDataDeclaration.InitialExpression != Compare.InitialExpression)
                return false;

            if (GenericDataDeclaration.ModuleName != Compare.ModuleName)
                return false;

            if (GetSyncToModuleSetting(GenericDataDeclaration) != GetSyncToModuleSetting(Compare))
                return false;

            return true;
        }
    }
}
