/*
 * Captures Trace output into a zip stream opened by PWZip. Init opens the stream, registers a
 * nested listener that buffers text in a StringBuilder, and starts a background thread. That
 * thread hands the buffered block to PWZip.AddBlock when it passes 65536 characters or a minute
 * has elapsed, checking once a second. Exit unhooks the listener, sets the stop flag, pauses
 * briefly, writes any leftover block and closes the stream. The listener's block and the stop flag
 * are the state shared between the thread and callers.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Valnelix.Util;

namespace Valnelix.Debug
{
    public static class DebugFile
    {
        private const string PASSWORD = "<zip-password>";
        private const string READMETXT = "Valnelix Diagnostic file. Please send to helpdesk@vendor.example, if requested";

        internal static string FilePath
        {
            get;
            private set;
        } 


        public static void Init(string path)
        {
            FilePath = path;
            _fileStream = PWZip.OpenNewZipFile(path, PASSWORD, READMETXT);

            _listener = new DbgListener();
            Trace.Listeners.Add(_listener);

            _thread = new Thread(_debugThread) {IsBackground = true};

            _thread.Start();
        }

        public static void Exit()
        {
            // Calling Exit before Init, or a second time, returns without doing anything.
            if (_listener == null || _fileStream==null)
                return;
            Trace.Listeners.Remove(_listener);
            _stopThread = true;
            Thread.Sleep(150);
            if (_listener.CurrentBlockSize>0)
                PWZip.AddBlock(_fileStream, _listener.GetBlock());
            PWZip.CloseZipFile(_fileStream);
            _fileStream = null;
        }

        private static void _debugThread()
        {
            try
            {

                var savetime = DateTime.Now.AddMinutes(1.0);
                while (!_stopThread)
                {
                    // Example: at 70000 buffered characters the block is written on the next
                    // one-second check, and the one-minute timer restarts.
                    if (_listener.CurrentBlockSize>65536 || DateTime.Now>savetime)
                    {
                        PWZip.AddBlock(_fileStream, _listener.GetBlock());
                        savetime = DateTime.Now.AddMinutes(1.0);
                    }
                    Thread.Sleep(1000);

                }

            }
            catch (ThreadAbortException)
            {}
            catch (Exception)
            {}
        }

        private static Stream _fileStream;

        private class DbgListener : TraceListener
        {
            public override void WriteLine(string message)
            {
                lock (_block)
                    _block.AppendLine(message);
            }

            public override void Write(string message)
            {
                lock (_block)
                    _block.Append(message);
            }

            public int CurrentBlockSize
            {
                get
                {
                    // Read without the lock; callers use it only as a threshold.
                    return _block.Length;
                }
            }

            public string GetBlock()
            {
                lock (_block)
                {
                    var result = _block.ToString();
                    // Swapping in a fresh builder means later writes start a new block instead of
                    // growing the returned one.
                    _block = new StringBuilder();
                    return result;
                }
            }

            private StringBuilder _block = new StringBuilder();
        }

        private static Thread _thread;
        private static DbgListener _listener;
        private static bool _stopThread = false;
    }
}
