/*
 * Writes text records to a series of numbered log files and rolls over to a new file when a record
 * count is reached. AddLine opens a file on first use. When the current file already holds the
 * maximum number of records, it closes that file, opens the next number and writes the first line
 * it was ever given as a header. Failures in Open, Close and writing are caught and ignored, so if
 * opening fails, m_file stays null and later lines are dropped without any error.
 */
using System;
using System.Text;
using System.IO;

namespace CommonNamespace
{
    class LogFile
    {
        /// <summary>
        /// Increments before each open, so the first file gets suffix 001 and each rollover moves
        /// to the next number.
        /// </summary>
        int m_opencnt = 0;
        String m_folder="";
        String m_filename="";
        String m_fileext="";
        int m_maxreccnt;
        int m_reccnt = 0;
        StreamWriter m_file = null;

        /// <summary>
        /// Holds the first string passed to AddLine; every later file starts with it.
        /// </summary>
        String m_firstline = "";

        public LogFile(String folder, String filename, String fileext, int maxreccnt)
        {
            m_folder = folder;
            m_filename = filename;
            m_fileext = fileext;
            m_maxreccnt = maxreccnt;
        }

        public int RecCnt
        {
            get
            {
                return m_reccnt;
            }
        }
        public void Open()
        {
            m_reccnt = 0;
            try
            {
                if (!System.IO.Directory.Exists(m_folder))
                {
                    System.IO.Directory.CreateDirectory(m_folder);
                }

                String filepath;

                // For folder "logs", name "run" and extension "txt", this gives logs\run_001.txt,
                // then logs\run_002.txt. FileMode.Create overwrites an existing file of that name.
                filepath = string.Format("{0}\\{1}_{2}.{3}", m_folder, m_filename, (++m_opencnt).ToString("D3"), m_fileext);
                // Text is encoded with Windows code page 1251. FileShare.Read lets other processes
                // read the file while it is open.
                m_file = new System.IO.StreamWriter(new FileStream(filepath, FileMode.Create, FileAccess.Write, FileShare.Read), System.Text.Encoding.GetEncoding(1251));
            }
            catch (System.Exception)
            {
            }
        }
        public void Close()
        {
            try
            {
                if (m_file != null)
                {
                    m_file.Close();
                    m_file = null;
                }
            }
            catch (System.Exception)
            {
            }
        }

        public void AddLine(String str)
        {
            if (m_firstline.Equals(""))
            {
                m_firstline = str;
            }

            if (m_file == null)
            {
                Open();
            }
            else if (m_reccnt >= m_maxreccnt)
            {
                Close();
                Open();
                // The recursive call sees an open file and m_reccnt reset to 0, so the header is
                // written and counts as the first record of the new file.
                AddLine(m_firstline);
            }

            try
            {
                if (m_file != null)
                {
                    // Write adds no line break, so callers supply their own line endings. Flushing
                    // after each record puts it on disk right away.
                    m_file.Write(str);
                    m_file.Flush();
                    m_reccnt++;
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
