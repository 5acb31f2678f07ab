/*
 * Reports files with given extension suffixes in one directory, first by a one-time scan and then
 * through a FileSystemWatcher, and passes each hit to subscribers. Every event is raised with the
 * payload as sender: a message string for ProgressMessageInfo, a FileInfo for NewFileAvailable and
 * RemovedFileAvailable, always with EventArgs.Empty. SearchDirectory may replace FilePatterns,
 * which the watcher handlers then use; CreateFileSystemWatcher starts watching and the Error
 * handler rebuilds the watcher.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;

namespace InvoiceFormatter.Helpers
{
    internal class FileWatcherHelper : IDisposable
    {
        public EventHandler ProgressMessageInfo;
        public EventHandler NewFileAvailable;
        public EventHandler RemovedFileAvailable;
        private FileSystemWatcher fileSystemWatcher;
        public string SourceUncPath { get; set; } = "";

        /// <summary>
        /// Suffixes compared with the end of each path case-insensitively in the handlers; a
        /// leading '*' is added only for the directory scan.
        /// </summary>
        private string[] FilePatterns = new string[] { ".pdf" };

        public FileWatcherHelper(string sourceUncPath)
        {
            SourceUncPath = sourceUncPath;
        }

        /// <summary>
        /// Scans only the top level of SourceUncPath. A non-empty path that does not exist is not
        /// checked here, so the enumeration throws to the caller.
        /// </summary>
        public void SearchDirectory(string[] filePatterns = null)
        {

            if (filePatterns != null)
            {
                FilePatterns = filePatterns;
            }

            if (string.IsNullOrEmpty(SourceUncPath))
            {
                ProgressMessageInfo?.Invoke(String.Format("{0} {1} existiert nicht.", DateTime.Now, SourceUncPath), EventArgs.Empty);
                return;
            }


            // Turns suffixes into search patterns, e.g. '.pdf' becomes '*.pdf'; a file matching
            // two patterns is reported twice.
            string[] extension_patterns = FilePatterns.Select(p => "*" + p).ToArray();

            var foundfiles = extension_patterns.SelectMany(pattern =>
            Directory.EnumerateFiles(SourceUncPath, pattern,
             SearchOption.TopDirectoryOnly)).ToList();

            if (foundfiles.Count > 0)
            {
                ProgressMessageInfo?.Invoke(String.Format("{0} {1} enthält {2} Dateien.", DateTime.Now, SourceUncPath, foundfiles.Count), EventArgs.Empty);
                foreach (var file in foundfiles)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    ProgressMessageInfo?.Invoke(String.Format("{0} Datei: '{1}' wurde hinzugefügt.", fileInfo.CreationTime, fileInfo.FullName), EventArgs.Empty);
                    NewFileAvailable?.Invoke(fileInfo, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// An empty path or one that does not exist is reported and no watcher is made.
        /// </summary>
        public void CreateFileSystemWatcher(bool includeSubdirectories)
        {
            if (string.IsNullOrEmpty(SourceUncPath) || !Directory.Exists(SourceUncPath))
            {
                ProgressMessageInfo?.Invoke(String.Format("{0} {1} existiert nicht.", DateTime.Now, SourceUncPath), EventArgs.Empty);
                return;
            }


            // No filter is set, so the watcher reports all files and the handlers apply
            // FilePatterns themselves.
            fileSystemWatcher = new FileSystemWatcher(SourceUncPath);
            fileSystemWatcher.IncludeSubdirectories = includeSubdirectories;
            fileSystemWatcher.Created += fileSystemWatcher_Created;
            fileSystemWatcher.Deleted += fileSystemWatcher_Deleted;
            fileSystemWatcher.Changed += fileSystemWatcher_Changed;
            fileSystemWatcher.Error += fileSystemWatcher_Error;

            ProgressMessageInfo?.Invoke(String.Format("{0} {1} wird gestartet.", DateTime.Now, SourceUncPath), EventArgs.Empty);
            // Events start only after all handlers are attached; they arrive on thread-pool
            // threads, so subscribers run there too.
            fileSystemWatcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// A change to a matching file is reported as a new file, so a file announced on Created
        /// can be announced again for each following Changed event.
        /// </summary>
        void fileSystemWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            foreach (string filePattern in FilePatterns)
            {
                if (e.FullPath.EndsWith(filePattern, StringComparison.OrdinalIgnoreCase))
                {
                    var fileInfo = new FileInfo(e.FullPath);
                    ProgressMessageInfo?.Invoke(String.Format("{0} Datei: '{1}' wurde hinzugefügt.", fileInfo.CreationTime, fileInfo.FullName) + $" Pfad: {SourceUncPath}", EventArgs.Empty);
                    NewFileAvailable?.Invoke(fileInfo, EventArgs.Empty);
                    break;
                }
            }
        }

        void fileSystemWatcher_Deleted(object sender, FileSystemEventArgs e)
        {
            // No pattern check: removing a file of any extension raises RemovedFileAvailable. The
            // file is gone, so CreationTime in the message is the default FileInfo gives for a
            // missing file.
            var fileInfo = new FileInfo(e.FullPath);
            ProgressMessageInfo?.Invoke(String.Format("{0} Datei: '{1}' wurde entfernt.", fileInfo.CreationTime, fileInfo.FullName), EventArgs.Empty);
            RemovedFileAvailable?.Invoke(fileInfo, EventArgs.Empty);

        }

        /// <summary>
        /// The failed watcher is disposed. The replacement is always created without
        /// subdirectories. The one-second sleep blocks the thread that raised the error.
        /// </summary>
        void fileSystemWatcher_Error(object sender, ErrorEventArgs e)
        {
            ProgressMessageInfo?.Invoke(String.Format("{0} Es wurd eine Ausnahme '{1}' ausgelöst. Der FileWatcher wird neu gestartet.", DateTime.Now, e.GetException()), EventArgs.Empty);
            fileSystemWatcher?.Dispose();
            fileSystemWatcher = null;
            Thread.Sleep(new TimeSpan(0, 0, 0, 1));
            CreateFileSystemWatcher(false);
        }

        void fileSystemWatcher_Created(object sender, FileSystemEventArgs e)
        {
            // Stops at the first matching suffix, so each Created event announces a file once.
            foreach (string filePattern in FilePatterns)
            {
                if (e.FullPath.EndsWith(filePattern, StringComparison.OrdinalIgnoreCase))
                {
                    var fileInfo = new FileInfo(e.FullPath);
                    ProgressMessageInfo?.Invoke(String.Format("{0} Datei: '{1}' wurde hinzugefügt.", fileInfo.CreationTime, fileInfo.FullName), EventArgs.Empty);
                    NewFileAvailable?.Invoke(fileInfo, EventArgs.Empty);
                    break;
                }
            }
        }

        public void Dispose()
        {
            // Nothing to release when no watcher was created, e.g. because the path check failed.
            if (fileSystemWatcher != null)
            { 
                fileSystemWatcher.EnableRaisingEvents = false;
                fileSystemWatcher.Dispose();
            }
        }
    }
}
