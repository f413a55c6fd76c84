// Stand-in for the RobotStudio host: a RAPID data declaration symbol.
using RobotStudio.Services.RapidLanguage;

namespace RobotStudio.Services.RapidLanguage.Symbols
{
    public enum RapidSymbolDataDeclarationKind { TaskPersistent, Variable, Constant, ReferenceParameter, NonreferenceParameter, LocalVariable }

    public partial class RapidSymbolDataDeclaration : RapidSymbol
    {
        public RapidSymbolDataDeclaration(string name, RapidUrl url, string dataType, RapidSymbolDataDeclarationKind kind) : base(name, url)
        {
            DataType = dataType; Kind = kind;
        }

        public string DataType { get; }
        public RapidSymbolDataDeclarationKind Kind { get; }
    }
}
