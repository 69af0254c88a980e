/*
 * Starts socat to link two raw pseudo terminals inside a fresh temporary directory and waits until
 * both links exist. On dispose it kills socat and removes the directory together with its links.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace Tests.Support
{
    /// <summary>Two linked pseudo terminals from socat: serve RTU on B, open A as the master's port.</summary>
    public sealed class PtyPair : IDisposable
    {
        public readonly string A;
        public readonly string B;
        private readonly string _dir;
        private readonly Process _socat;

        public PtyPair()
        {
            // The GUID in the name keeps separate pairs apart.
            _dir = Path.Combine(Path.GetTempPath(), "pty-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(_dir);
            A = Path.Combine(_dir, "A");
            B = Path.Combine(_dir, "B");
            ProcessStartInfo start = new ProcessStartInfo("socat", $"-d -d pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}")
            {
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            _socat = Process.Start(start);
            // socat's -d -d diagnostics go to the redirected stderr, and reading them
            // asynchronously keeps that pipe drained.
            _socat.BeginErrorReadLine();
            // Waits at most 100 × 50 ms, five seconds, for both links.
            for (int i = 0; i < 100 && !(File.Exists(A) && File.Exists(B)); i++)
                Thread.Sleep(50);
            if (!File.Exists(A) || !File.Exists(B))
                throw new InvalidOperationException("socat made no pty pair");
        }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit();
            // Runs only after socat has exited; true removes the links along with the directory.
            Directory.Delete(_dir, true);
        }
    }
}
