/*
 * Holds a version number and its publish date, or an error text when the lookup failed.
 */
using System;

namespace ALREVIO.Warmup.Update
{
    public class LatestVersion
    {
        private readonly Version _version;
        private readonly DateTime _publishDate;

        public Version Version
        {
            get { return _version; }
        }

        public DateTime PublishDate
        {
            get { return _publishDate; }
        }

        public string ErrorText { get; private set; }

        public LatestVersion() { }

        public LatestVersion(string errorText)
        {
            // Error results get version 0.0 rather than null; the parameterless constructor leaves
            // Version null.
            _version = new Version();
            ErrorText = errorText;
        }

        public LatestVersion(string version, DateTime publishDate, string errorText)
        {
            // Throws if the string is not a valid version format.
            _version = new Version(version);
            _publishDate = publishDate;
            ErrorText = errorText;
        }
    }
}
