// Stand-in for the RobotStudio host: the RAPID data values of a controller, by symbol URL (kept in memory).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RobotStudio.Services.RobApi
{
    public partial class RobDataDomain
    {
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        /// <summary>The value text of the data, empty when it has none.</summary>
        public Task<string> TryGetValue(string url) => Task.FromResult(url != null && _values.TryGetValue(url, out string v) ? v : string.Empty);

        public Task<RobApiResult> TrySetValue(string url, string value, bool persistent)
        {
            _values[url] = value;
            return Task.FromResult(new RobApiResult());
        }
    }
}
