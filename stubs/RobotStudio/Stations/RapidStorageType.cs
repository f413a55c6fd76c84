// Stand-in for the RobotStudio host: the storage type of a RAPID data declaration.
namespace DRAVEVIO.Robotics.RobotStudio.Stations
{
    public enum RapidStorageType
    {
        VariableValue, PersistentValue, ByReferenceParameter, ByValueParameter, AutomaticStorage, GlobalOrLocal, Local, Global, ConstantValue
    }
}
