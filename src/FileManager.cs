/*
 * Reads a whole file as text, or writes text to a file, in one call each. Both methods store the
 * stream they open in one shared static field. They return "ERROR" and log the exception when the
 * stream cannot be opened; on success the read returns the contents and the write returns an empty
 * string.
 */
using System;
using System.IO;

public class FileManager
{
    static FileStream file;

    /// <summary>
    /// Only opening the stream is inside the try block, so an exception thrown while reading
    /// reaches the caller.
    /// </summary>
    public static string ReadFromFile(string strFileName)
    {
        try
        {
            file = new FileStream(strFileName, FileMode.Open, FileAccess.Read);
        }
        catch (FileNotFoundException fnfEx)
        {
            ULogger.Error().Invoke("File not found error: " + fnfEx.ToString());
            return "ERROR";
        }
        catch (System.IO.IsolatedStorage.IsolatedStorageException isoex)
        {
            ULogger.Error().Invoke("System.IO error: " + isoex.ToString());
            return "ERROR";
        }
        catch (Exception ex)
        {
            ULogger.Error().Invoke("General Exception: " + ex.ToString());
            return "ERROR";
        }

        StreamReader strReader = new StreamReader(file);
        string strContents = strReader.ReadToEnd();

        strReader.Close();
        file.Close();

        return strContents;
    }
    /// <summary>
    /// The default FileMode.CreateNew throws when the file already exists. The general catch
    /// handles that and returns "ERROR", so pass FileMode.Create to overwrite an existing file.
    /// </summary>
    public static string WriteToFile(string strFileName
    , string newContent
    , FileMode fileMode = FileMode.CreateNew)
    {
        try
        {
            file = new FileStream(strFileName, fileMode, FileAccess.Write);
        }
        catch (FileNotFoundException fnfEx)
        {
            ULogger.Error().Invoke("File not found error: " + fnfEx.ToString());
            return "ERROR";
        }
        catch (System.IO.IsolatedStorage.IsolatedStorageException isoex)
        {
            ULogger.Error().Invoke("System.IO error: " + isoex.ToString());
            return "ERROR";
        }
        catch (Exception ex)
        {
            ULogger.Error().Invoke("General Exception: " + ex.ToString());
            return "ERROR";
        }

        StreamWriter strWriter = new StreamWriter(file);

        strWriter.Write(newContent);
        // Closing the writer flushes the buffered text before the file itself is closed.
        strWriter.Close();

        file.Close();

        return string.Empty;
    }


}
