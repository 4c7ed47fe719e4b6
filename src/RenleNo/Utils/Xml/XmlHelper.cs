/*
 * Deserializes an XML string into an instance of T with XmlSerializer, reporting failure through
 * resultMessage and a null result instead of throwing.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace RenleNo.Utils.Xml
{
	public static class XmlHelper
	{
		public static T GetObjectFromXml<T>(string input, out string resultMessage) where T : class
		{
			if (string.IsNullOrWhiteSpace(input))
			{
				resultMessage = "Error parsing xml: content is empty";
				return null;
			}

			T result = null;
			try
			{
				using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(input)))
				{
					using (StreamReader reader = new StreamReader(stream))
					{
						XmlSerializer serializer = new XmlSerializer(typeof(T));

						result = (T)serializer.Deserialize(reader);
						reader.Close();
					}
				}
			}
			catch (System.InvalidOperationException ex)
			{
				// XmlSerializer reports bad XML as InvalidOperationException with the cause in
				// InnerException, so both messages are joined; other exceptions are not caught.
				string details = ex.Message + (ex.InnerException != null ? ": " + ex.InnerException.Message : "");
				resultMessage = string.Format("Internal error {0} during parsing xml", details);
				return null;
			}

			resultMessage = "";
			return result;
		}
	}
}
