// Stand-in for UnityEngine.Networking's download and upload handlers (Unity): they hold the bytes of an answer or a body.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public abstract class DownloadHandler : IDisposable
    {
        private byte[] _data;

        public byte[] data => _data ?? Array.Empty<byte>();
        public string text => _data == null || _data.Length == 0 ? "" : Encoding.UTF8.GetString(_data);

        internal void Receive(byte[] bytes)
        {
            _data = bytes;
        }

        /// <summary>
        /// Frees nothing here; Unity's releases the handler's native memory.
        /// </summary>
        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }
    }
}
