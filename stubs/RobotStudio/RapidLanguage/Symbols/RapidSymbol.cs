// Stand-in for the RobotStudio host: a RAPID symbol of a task (data or routine) with its URL.
using RobotStudio.Services.RapidLanguage;

namespace RobotStudio.Services.RapidLanguage.Symbols
{
    public partial class RapidSymbol
    {
        public RapidSymbol(string name, RapidUrl url) { Name = name; Url = url; }

        public string Name { get; }
        public RapidUrl Url { get; }
        public string ModuleDocumentId => Url?.ModuleName ?? string.Empty;
    }
}
