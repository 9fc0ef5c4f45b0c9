/*
 * Enforces one running copy per id: the first process to create the named mutex becomes primary
 * and runs a background loop that accepts named-pipe connections, reading one line from each and
 * invoking the wake callback when it matches the configured message. Later processes find the
 * mutex already existing, connect to the same pipe name as a client and write that message.
 * TryStart must run before either role is used; Dispose stops the loop before its next pass and
 * releases the mutex only when this process owns it.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32;

namespace ElmeZa.UI
{
    using System;
    using System.IO;
    using System.Threading;
    using System.IO.Pipes;

    /// <summary>
    /// Ensures only one instance of the application runs (Mutex + EventWaitHandle + NamedPipe)
    /// </summary>
    public class SingleInstanceAppHelper : IDisposable
    {
        private Mutex _mutex;
        private EventWaitHandle _eventWaitHandle;
        private CancellationTokenSource _cts;
        private readonly string _appId;
        private readonly string _wakeMessage;
        private readonly Action _onWakeRequest;

        public bool IsFirstInstance { get; private set; }

        public SingleInstanceAppHelper(string appId, string wakeMessage, Action onWakeRequest)
        {
            _appId = CreateSafeId(appId);
            _wakeMessage = wakeMessage;
            _onWakeRequest = onWakeRequest;
        }

        /// <summary>
        /// Attempts to become the primary instance; returns false if another instance is already running.
        /// </summary>
        public bool TryStart()
        {
            // Global mutex across sessions (Global\ prefix for services/RDP)
            var mutexName = "Global\\" + _appId;
            // Requesting initial ownership means the creating process holds the mutex until
            // Dispose; createdNew is false when another process already made it, and that is the
            // only test for being primary.
            _mutex = new Mutex(true, mutexName, out var createdNew);
            IsFirstInstance = createdNew;

            // Create or open the named event
            _eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, _appId);

            if (createdNew)
            {
                // Start named pipe listener in the primary instance
                _cts = new CancellationTokenSource();
                // The listener receives the token as its state object, so cancelling the source in
                // Dispose reaches it.
                ThreadPool.QueueUserWorkItem(ListenForMessages, _cts.Token);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sends wake message to the existing instance.
        /// </summary>
        public void NotifyExistingInstance()
        {
            try
            {
                using (var client = new NamedPipeClientStream(_appId))
                {
                    // Waits at most one second for the primary's server; a timeout or missing
                    // server throws and is only logged, and the caller still shuts down.
                    client.Connect(1000);
                    using (var writer = new StreamWriter(client))
                    {
                        writer.AutoFlush = true;
                        writer.WriteLine(_wakeMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failed to notify existing instance: " + ex.Message);
            }
        }

        private void ListenForMessages(object state)
        {
            var ct = (CancellationToken)state;

            while (!ct.IsCancellationRequested)
            {
                // A fresh server instance on each pass serves exactly one client; cancellation is
                // checked only before creating the next one, not while WaitForConnection blocks.
                using (var server = new NamedPipeServerStream(_appId))
                {
                    try
                    {
                        server.WaitForConnection();
                        using (var reader = new StreamReader(server))
                        {
                            var message = reader.ReadLine();
                            // Only the first line counts; any other text, or a client that closes
                            // without writing and so yields null, is ignored.
                            if (message == _wakeMessage)
                            {
                                _onWakeRequest?.Invoke();
                            }
                        }
                    }
                    catch (IOException)
                    {
                        // ignore and loop again
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Pipe error: " + ex.Message);
                    }
                }
            }
        }

        public void Dispose()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }

            if (_eventWaitHandle != null)
            {
                _eventWaitHandle.Close();
                _eventWaitHandle = null;
            }

            if (_mutex != null)
            {
                // Only the owning process may release; a secondary never acquired the mutex, so
                // releasing it there would throw.
                if (IsFirstInstance)
                {
                    _mutex.ReleaseMutex();
                }
                _mutex.Dispose();
                _mutex = null;
            }
        }

        /// <summary>
        /// Prepares a safe appId for use in named kernel objects.
        /// </summary>
        public string CreateSafeId(string rawName)
        {
            if (string.IsNullOrWhiteSpace(rawName))
                rawName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;

            string safe = rawName;
            // Invalid file-name characters include the backslash, which would otherwise act as a
            // namespace separator in the Global\ mutex name.
            foreach (char c in System.IO.Path.GetInvalidFileNameChars())
                safe = safe.Replace(c, '_');

            // Often safer to avoid spaces/dashes in kernel names
            safe = safe.Replace(" ", "_").Replace("-", "_").Replace(".", "_");

            return safe;
        }
    }
}
