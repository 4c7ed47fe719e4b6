using System.IO;

namespace RenleNo.Utils.Web
{
	/// <summary>
	/// Represents a form resource
	/// </summary>
	public class FileParameter
	{
		public Stream FileStream { get; private set; }
		public byte[] FileBinaryContent { get; private set; }

		/// <summary>
		/// http form field name (value)
		/// </summary>
		public string FileName { get; private set; }

		/// <summary>
		/// http ContentType of a form resource (for upload)
		/// </summary>
		public string ContentType { get; private set; }

		public FileParameter(byte[] file)
			: this(file, null)
		{ }

		public FileParameter(Stream fileStream, string filename)
			: this(fileStream, null, filename, null)
		{ }

		public FileParameter(byte[] file, string filename)
			: this(null, file, filename, null)
		{ }

		/// <summary>
		/// Referencing application requires form upload support, so several constructors
		/// needs to be provided as public.
		/// </summary>
		public FileParameter(Stream fileStream, byte[] file, string filename, string contenttype)
		{
			FileBinaryContent = file;
			FileName = filename;
			ContentType = contenttype;
			FileStream = fileStream;
		}
	}
}
