/*
 * Appends timestamped lines to one file, creating the file if it is absent and opening and closing
 * it on every call, so no handle is held between calls. A relative fileName resolves against the
 * process's current directory.
 */
using System;
using System.Linq;
using System.IO;

namespace TalvaTro
{
    public class Log
    {
        private FileStream fileStream = null;
         private string logFile;
        private StreamWriter writer;
        public Log(string fileName) 
        {
            logFile = fileName;
        }

        public void log(String info) 
        {
            try 
            {
               
                FileInfo fileInfo = new FileInfo(logFile);
                if (!fileInfo.Exists) 
                {
                    fileStream = fileInfo.Create();
                    writer = new StreamWriter(fileStream);
                }
                else 
                {
                    fileStream=fileInfo.Open(FileMode.Append, FileAccess.Write);
                    writer = new StreamWriter(fileStream);                  
                }
                // Each line is DateTime.Now in the current culture's default format, then ": ",
                // then the text.
                writer.WriteLine(DateTime.Now + ": " + info);
            }

                finally
                {
                    // There is no catch, so I/O errors reach the caller once this cleanup has run.
                    if (writer != null)
                    {
                        writer.Close();
                        writer.Dispose();
                        fileStream.Close();
                        fileStream.Dispose();
                    }
                }
            
        }
    }
}
