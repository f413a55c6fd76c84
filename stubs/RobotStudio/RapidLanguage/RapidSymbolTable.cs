// Stand-in for the RobotStudio host: the RAPID symbols of a task, read from its data declarations and procedures.
// Rule: the controller holds a data declaration or a procedure once it has a module (one not yet synchronized has none).
using System;
using System.Collections.Generic;
using System.Linq;
using DRAVEVIO.Robotics.RobotStudio.Stations;
using RobotStudio.Services.RapidLanguage.Symbols;

namespace RobotStudio.Services.RapidLanguage
{
    public partial class RapidSymbolTable
    {
        private readonly RsTask _task;

        public RapidSymbolTable(RsTask task) { _task = task; }

        private string Url(string module, string name) => "/RAPID/" + _task.Name + "/" + module + "/" + name;

        private IEnumerable<RapidSymbol> Symbols()
        {
            foreach (RsDataDeclaration d in _task.DataDeclarations.Where(d => !string.IsNullOrEmpty(d.ModuleName)))
                yield return new RapidSymbolDataDeclaration(d.Name, (RapidUrl)Url(d.ModuleName, d.Name), d.DataType,
                    d.StorageType == RapidStorageType.VariableValue ? RapidSymbolDataDeclarationKind.Variable
                    : d.StorageType == RapidStorageType.ConstantValue ? RapidSymbolDataDeclarationKind.Constant : RapidSymbolDataDeclarationKind.TaskPersistent);
            foreach (RsPathProcedure p in _task.PathProcedures.Where(p => !string.IsNullOrEmpty(p.ModuleName)))
                yield return new RapidSymbol(p.Name, (RapidUrl)Url(p.ModuleName, p.Name));
        }

        /// <summary>The data declarations of the data type visible in the task.</summary>
        public RapidSymbolDataDeclaration[] GetVisibleDataDeclarations(RapidUrl scope, string dataType) =>
            Symbols().OfType<RapidSymbolDataDeclaration>().Where(d => string.Equals(d.DataType, dataType, StringComparison.OrdinalIgnoreCase)).ToArray();

        public RapidSymbol[] GetSymbolsFromName(string name) =>
            Symbols().Where(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();

        public RapidSymbol GetSymbolFromUrl(RapidUrl url) =>
            Symbols().FirstOrDefault(s => s.Url.Equals(url) || s.Url.Url.EndsWith("/" + url?.Url?.Trim('/').Split('/').Last(), StringComparison.OrdinalIgnoreCase));
    }
}
