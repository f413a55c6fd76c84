// Stand-in for the RobotStudio host: a RAPID symbol URL, "/RAPID/<task>/<module>/<name>".
namespace RobotStudio.Services.RapidLanguage
{
    public partial class RapidUrl
    {
        public RapidUrl(string url) { Url = url ?? string.Empty; }

        public string Url { get; }

        private string Part(int i)
        {
            string[] p = Url.Trim('/').Split('/');
            return i < p.Length ? p[i] : null;
        }

        public string ModuleName => Part(3) != null ? Part(2) : null;

        public static explicit operator RapidUrl(string url) => new RapidUrl(url);
        public static implicit operator string(RapidUrl url) => url?.Url;
        public override string ToString() => Url;
        public override bool Equals(object obj) => obj is RapidUrl u && u.Url == Url;
        public override int GetHashCode() => Url.GetHashCode();
    }
}
