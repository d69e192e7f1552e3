using System;

namespace RALBETO.Common.Compression.Zip
{
    /// <summary>
    /// Zip-Archiv (dünne Hülle über DotNetZip): Dateien hinzufügen und das Archiv speichern.
    /// </summary>
    public class ZipFile : IDisposable
    {
        private readonly Ionic.Zip.ZipFile _zip = new Ionic.Zip.ZipFile();

        /// <summary>
        /// Fügt eine Datei hinzu; directoryPathInArchive "" legt sie in die Wurzel des Archivs.
        /// </summary>
        public void AddFile(string fileName, string directoryPathInArchive)
        {
            _zip.AddFile(fileName, directoryPathInArchive);
        }

        public void Save(string fileName)
        {
            _zip.Save(fileName);
        }

        public void Dispose()
        {
            _zip.Dispose();
        }
    }
}
