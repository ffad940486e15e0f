using System;
using System.IO;

namespace WPFUtils
{
	/// <summary>
	/// Forwards to another stream and lets go of it when disposed, so a BitmapImage holding this
	/// wrapper does not keep the wrapped stream alive. The wrapped stream itself is not closed.
	/// </summary>
	public class WrappingStream : Stream
	{
		private Stream stream;

		public WrappingStream(Stream stream)
		{
			this.stream = stream;
		}

		private Stream Inner
		{
			get
			{
				if (stream == null)
					throw new ObjectDisposedException(GetType().Name);
				return stream;
			}
		}

		public override bool CanRead { get { return stream != null && stream.CanRead; } }
		public override bool CanSeek { get { return stream != null && stream.CanSeek; } }
		public override bool CanWrite { get { return stream != null && stream.CanWrite; } }
		public override long Length { get { return Inner.Length; } }
		public override long Position { get { return Inner.Position; } set { Inner.Position = value; } }
		public override void Flush() { Inner.Flush(); }
		public override int Read(byte[] buffer, int offset, int count) { return Inner.Read(buffer, offset, count); }
		public override long Seek(long offset, SeekOrigin origin) { return Inner.Seek(offset, origin); }
		public override void SetLength(long value) { Inner.SetLength(value); }
		public override void Write(byte[] buffer, int offset, int count) { Inner.Write(buffer, offset, count); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				stream = null;
			base.Dispose(disposing);
		}
	}
}
