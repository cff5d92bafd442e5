// Stand-in for the Task Scheduler service (Microsoft.Win32.TaskScheduler), which exists only on Windows.
// Its store is on disk under <temp>/TaskScheduler: a task folder is a directory, a task a file whose text
// is its state (Running, Ready).
using System;
using System.IO;
using System.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    /// <summary>
    /// There are only three states here, while the library's TaskState also has Disabled and
    /// Queued.
    /// </summary>
    public enum TaskState
    {
        Unknown,
        Ready,
        Running
    }

    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; } = new TaskFolder(Path.Combine(Path.GetTempPath(), "TaskScheduler"));

        public TaskFolder? GetFolder(string folderName)
        {
            string path = RootFolder.PathOf(folderName);
            return Directory.Exists(path) ? new TaskFolder(path) : null;
        }

        public void Dispose()
        {
        }
    }

    public class TaskFolder
    {
        private readonly string _path;

        internal TaskFolder(string path)
        {
            _path = path;
        }

        public Task[] Tasks => Directory.GetFiles(_path).Select(file => new Task(file)).ToArray();

        internal string PathOf(string name)
        {
            return Path.Combine(_path, name.Trim('\\').Replace('\\', Path.DirectorySeparatorChar));
        }

        public void DeleteTask(string name, bool exceptionOnNotExists)
        {
            string path = PathOf(name);
            if (!File.Exists(path) && exceptionOnNotExists)
            {
                throw new FileNotFoundException("Task not found", name);
            }
            File.Delete(path);
        }

        public void DeleteFolder(string subFolderName, bool exceptionOnNotExists)
        {
            string path = PathOf(subFolderName);
            if (Directory.Exists(path))
            {
                Directory.Delete(path);
            }
            else if (exceptionOnNotExists)
            {
                throw new DirectoryNotFoundException("Task folder not found: " + subFolderName);
            }
        }
    }

    public class Task
    {
        private readonly string _path;

        internal Task(string path)
        {
            _path = path;
        }

        public string Name => Path.GetFileName(_path);

        public TaskState State => Enum.TryParse(File.ReadAllText(_path).Trim(), out TaskState state) ? state : TaskState.Unknown;

        public void Stop()
        {
            // Stopping only rewrites the state text to Ready; no running process is ended, unlike
            // the real service.
            File.WriteAllText(_path, TaskState.Ready.ToString());
        }
    }
}
