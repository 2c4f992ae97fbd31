using System;
using System.Text;
using System.Text.RegularExpressions;

namespace ELROVAN
{
    static class UtilityString
    {
        /// <summary>
        /// Collapses each run of white space into one space.
        /// </summary>
        public static string RemoveDoubleWhitespace(string value)
        {
            return Regex.Replace(value, @"\s{2,}", " ");
        }
    }

    static class UtilityException
    {
        /// <summary>
        /// The messages of the exception and its inner exceptions; empty for no exception.
        /// </summary>
        public static string BuildErrorMessage(Exception exception)
        {
            StringBuilder message = new StringBuilder();
            for (; exception != null; exception = exception.InnerException)
            {
                if (message.Length > 0)
                    message.Append(' ');
                message.Append(exception.Message);
            }
            return message.ToString();
        }
    }

    /// <summary>
    /// A named shared-memory block that progress text is published into: a 4-byte length, then
    /// the text in UTF-16.
    /// </summary>
    class MemoryMappedFile
    {
        private const int Capacity = 4096;
        private readonly System.IO.MemoryMappedFiles.MemoryMappedFile _map;

        private MemoryMappedFile(System.IO.MemoryMappedFiles.MemoryMappedFile map)
        {
            _map = map;
        }

        /// <summary>
        /// Opens the named mapping, creating it when its reader has not done so yet.
        /// </summary>
        public static MemoryMappedFile FindFile(string name)
        {
            return new MemoryMappedFile(System.IO.MemoryMappedFiles.MemoryMappedFile.CreateOrOpen(name, Capacity));
        }

        public static void Write(MemoryMappedFile file, string text)
        {
            byte[] bytes = Encoding.Unicode.GetBytes(text);
            int length = Math.Min(bytes.Length, Capacity - 4);
            using (var view = file._map.CreateViewAccessor())
            {
                view.Write(0, length);
                view.WriteArray(4, bytes, 0, length);
            }
        }

        public static void CloseFile(MemoryMappedFile file)
        {
            file._map.Dispose();
        }
    }
}
