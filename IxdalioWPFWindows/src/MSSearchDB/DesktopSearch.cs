/*
 * Builds FileItems lists of media and document files, either from the Windows Search index through
 * its OLE DB provider or by walking removable drives. Query picks a column list and FREETEXT
 * filter for options.Kind, and ReadFullInfo turns each row into a FindFileInfo by column position,
 * so Query's column order and ReadFullInfo's index switch must stay matched. Both paths filter by
 * extension through options.IsFileIncluded and wrap each FindFileInfo in a FileItem with the same
 * options. The static unknown-artist and unknown-album texts are shared by all instances and fill
 * empty audio fields.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data;
using System.IO;

namespace Ixdalio.WPF.Windows.MSSearchDB
{
    public class DesktopSearch
    {
        /// <summary>
        /// Set these before querying audio; if they are left null, an empty artist or album is
        /// replaced by null.
        /// </summary>
        static private String _UnknownArtistText;
        static private String _UnknownAlbumText;

        static public String UnknownArtistText
        {
            set { _UnknownArtistText = value; }
            get { return _UnknownArtistText; }
        }

        static public String UnknownAlbumText
        {
            set { _UnknownAlbumText = value; }
            get { return _UnknownAlbumText; }
        }

        /// <summary>
        /// Scans every running process for one named SearchIndexer, compared case-insensitively
        /// under the current culture, and stops at the first match.
        /// </summary>
        public bool IsIndexerRunning()
        {
            bool running = false;

            // Get all Windows processes
            System.Diagnostics.Process[] TaskList = System.Diagnostics.Process.GetProcesses();

            // Check for the search indexer.
            foreach (System.Diagnostics.Process task in TaskList)
            {
                if (task.ProcessName.Equals("SearchIndexer", StringComparison.CurrentCultureIgnoreCase))
                {
                    running = true;
                    break;
                }
            }
            return running;
        }

        /// <summary>
        /// Walks each ready removable drive recursively and builds one FileItem per included file;
        /// the whole tree is listed into one list before any filtering.
        /// </summary>
        public FileItems QueryRemovableDrives(QueryOptions options)
        {
            FileItems items = new FileItems();

            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                // Drives that are not removable, or removable but not ready because no medium is
                // present, are skipped.
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                {
                    // Files with no extension are skipped, because GetExtension gives an empty
                    // string for them; otherwise the extension is passed on with its leading dot.
                    List<FileInfo> files = GetReadableFiles(drive.RootDirectory);
                    foreach (FileInfo file in files)
                    {
                        String extension = Path.GetExtension(file.Name);
                        if (extension.Length > 0 && options.IsFileIncluded(extension))
                        {
                            // Only the fields the file system can supply are filled: the full
                            // path, name, extension, last write time, and creation time used as
                            // the date taken. PixelWidth is set to -1, and size and type text are
                            // left unset.
                            FindFileInfo findFileInfo = new FindFileInfo();
                            findFileInfo.Url = Path.Combine(file.Directory.ToString(), file.Name);
                            findFileInfo.ItemNameDisplay = file.Name;
                            findFileInfo.PixelWidth = -1;
                            findFileInfo.FileExtension = extension;
                            findFileInfo.ModifiedDate = file.LastWriteTime;
                            findFileInfo.PhotoDateTaken = file.CreationTime;

                            FileItem item = new FileItem(findFileInfo, options);
                            items.Add(item);
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Lists the files in a folder and every folder below it, skipping a folder that cannot be
        /// read, such as a drive's System Volume Information.
        /// </summary>
        private static List<FileInfo> GetReadableFiles(DirectoryInfo folder)
        {
            List<FileInfo> files = new List<FileInfo>();
            // The try covers both listing and recursion. An UnauthorizedAccessException from
            // GetDirectories keeps the files already added from this folder, while a subfolder's
            // denial is caught in its own call; other exception types go on to the caller.
            try
            {
                files.AddRange(folder.GetFiles());
                foreach (DirectoryInfo subFolder in folder.GetDirectories())
                {
                    files.AddRange(GetReadableFiles(subFolder));
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            return files;
        }

        public FileItems Query(QueryOptions options)
        {
            LogFile.LogLine("DesktopSearch::Query", "Begin");
            FileItems items = new FileItems();

            // Windows Search OLE DB provider; the SQL below runs against its SYSTEMINDEX catalog.
            String connectionString =
                "Provider=Search.CollatorDSO.1;" +
                "EXTENDED PROPERTIES=\"Application=Windows\";";

            // The connection is opened inside the try, so a failure to open is caught and an empty
            // list is returned.
            OleDbConnection cnn = new OleDbConnection(connectionString);
            OleDbDataAdapter adapter = new OleDbDataAdapter();

            String kindQuery = null;
            String columnsToSelect = null;
            int readValueCount = 0;
            // For each Kind, columns 0 to 4 are the same, and readValueCount equals the number of
            // columns listed. ReadFullInfo reads by position, so a column added or moved here must
            // be matched there. Any other Kind leaves both strings null, and they format as empty
            // text.
            switch (options.Kind)
            {
                case FindKind.Audio:
                    kindQuery = "FREETEXT(\"System.Kind\", 'music')";
                    columnsToSelect =
                            " System.ItemNameDisplay, System.Size, System.ItemUrl, System.ItemTypeText, " +
                            "System.FileExtension, System.Media.Duration, System.Music.AlbumArtist, " +
                            "System.Music.AlbumTitle, System.Title";
                    readValueCount = 9;
                    break;
                case FindKind.Documents:
                    kindQuery = "FREETEXT(\"System.Kind\", 'document')";
                    columnsToSelect =
                            " System.ItemNameDisplay, System.Size, System.ItemUrl, System.ItemTypeText, " +
                            "System.FileExtension";
                    readValueCount = 5;
                    break;
                case FindKind.Photo:
                    kindQuery = "FREETEXT(\"System.Kind\", 'picture')";
                    columnsToSelect =
                            " System.ItemNameDisplay, System.Size, System.ItemUrl, System.ItemTypeText, " +
                            "System.FileExtension, System.DateModified, System.Image.HorizontalSize, " +
                            "System.Image.VerticalSize, System.Photo.DateTaken";
                    readValueCount = 9;
                    break;
                case FindKind.Video:
                    kindQuery = "FREETEXT(\"System.Kind\", 'video')";
                    columnsToSelect =
                            " System.ItemNameDisplay, System.Size, System.ItemUrl, System.ItemTypeText, " +
                            "System.FileExtension, System.Media.Duration, System.DateModified, " +
                            "System.Video.FrameWidth, System.Video.FrameHeight";
                    readValueCount = 9;
                    break;
                case FindKind.RecordedTV:
                    kindQuery = "FREETEXT(\"System.Kind\", 'recordedtv')";
                    columnsToSelect =
                            " System.ItemNameDisplay, System.Size, System.ItemUrl, System.ItemTypeText, " +
                            "System.FileExtension, System.Media.Duration, System.DateModified, " +
                            "System.Video.FrameWidth, System.Video.FrameHeight";
                    readValueCount = 9;
                    break;
            }

            try
            {
                cnn.Open();
                // Example for Documents: SELECT  System.ItemNameDisplay, ..., System.FileExtension
                // from SYSTEMINDEX where FREETEXT("System.Kind", 'document').
                String selectSQL = String.Format("SELECT {0} from SYSTEMINDEX where {1}", columnsToSelect, kindQuery);
                OleDbCommand command = new OleDbCommand(selectSQL, cnn);
                using (OleDbDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        ReadFullInfo(items, reader, options, readValueCount);                    
                    }
                }
            }
            catch (Exception e)
            {
                // Errors go to the console, not the log; rows read before the error stay in items
                // and are returned.
                Console.WriteLine(e.Message);
            }
            finally
            {
                // Closing the connection also releases the command made on it.
                cnn.Close();
            }
            // Begin and End are logged whether or not the query succeeded.
            LogFile.LogLine("DesktopSearch::Query", "End");
            return items;
        }

        /// <summary>
        /// Turns one result row into a FileItem added to items; valueCount limits how many columns
        /// are read and comes from the Kind's column list in Query.
        /// </summary>
        private void ReadFullInfo(FileItems items, OleDbDataReader reader, QueryOptions options, int valueCount)
        {
            // A DBNull extension or url reads as empty instead of throwing, so the read of the
            // later rows goes on.
            String extension = reader.GetValue(4).ToString();
            // Column 2 is System.ItemUrl and column 4 is System.FileExtension in every column list
            // Query builds.
            String path = reader.GetValue(2).ToString();
            // Only rows whose url begins with 'file:' (case-sensitive in this test), whose
            // extension is not exactly '.lnk' and passes IsFileIncluded go on; any other row is
            // dropped without a message.
            String urlFilePrefixType = "file:";

            // NOTE: We want to skip Shortcuts
            if (extension != ".lnk" && path.StartsWith(urlFilePrefixType) && options.IsFileIncluded(extension))
            {
                try
                {
                    // Example: 'file:C:/Music/a.mp3' has its 5-character prefix removed and its
                    // slashes turned, becoming 'C:\Music\a.mp3'.
                    int position = 0;
                    if (path.StartsWith(urlFilePrefixType, StringComparison.CurrentCultureIgnoreCase))
                    {
                        position += urlFilePrefixType.Length;
                    }
                    String file;

                    if (position > 0)
                    {
                        file = path.Substring(position).Replace('/', '\\');
                    }
                    else
                    {
                        file = path;
                    }
                    String directory = Path.GetDirectoryName(file);

                    // The loop walks the columns in order, and the switch gives each position its
                    // meaning. Positions 5 to 8 differ by Kind, matching Query: Audio has
                    // duration, album artist, album title and title. Photo has date modified,
                    // width, height and date taken. Video and RecordedTV have duration, date
                    // modified, width and height. Documents stops at 4.
                    FindFileInfo findFileInfo = new FindFileInfo();
                    for (int i = 0; i < valueCount; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                // GetString throws on a DBNull or non-string value; the catch
                                // below then drops only this row.
                                findFileInfo.ItemNameDisplay = reader.GetString(i);
                                break;
                            case 1:
                                findFileInfo.Size = reader.GetValue(i).ToString();
                                break;
                            case 2:
                                // Column 2 is not read again; the local path built above is stored
                                // in its place.
                                findFileInfo.Url = file;
                                break;
                            case 3:
                                findFileInfo.ItemTypeText = reader.GetValue(i).ToString();
                                break;
                            case 4:
                                findFileInfo.FileExtension = reader.GetString(i);
                                break;
                            case 5:
                                switch (options.Kind)
                                {
                                    case FindKind.Audio:
                                    case FindKind.Video:
                                    case FindKind.RecordedTV:
                                        findFileInfo.MediaDuration = reader.GetValue(i).ToString();
                                        break;
                                    case FindKind.Photo:
                                        {
                                            // A DBNull date falls back to the file's last write
                                            // time on disk. PhotoDateTaken starts as this date and
                                            // is replaced at column 8 only when the index has a
                                            // date taken.
                                            Object v = reader.GetValue(i);
                                            if (v != null && v is DateTime)
                                            {
                                                DateTime dateModified = (DateTime)reader.GetValue(i);
                                                // ToLocalTime treats a value of Unspecified kind as
                                                // UTC.
                                                findFileInfo.ModifiedDate = dateModified.ToLocalTime();
                                            }
                                            else
                                            {
                                                // File.GetLastWriteTime does not throw for a missing
                                                // file but returns a fixed placeholder time.
                                                findFileInfo.ModifiedDate = File.GetLastWriteTime(findFileInfo.Url);
                                            }
                                            findFileInfo.PhotoDateTaken = findFileInfo.ModifiedDate;
                                        }
                                        break;
                                }
                                break;
                            case 6:
                                switch (options.Kind)
                                {
                                    case FindKind.Audio:
                                        {
                                            // DBNull turns into an empty string here, which
                                            // triggers the UnknownArtistText fallback.
                                            findFileInfo.MusicAlbumArtist = reader.GetValue(i).ToString();
                                            if (String.IsNullOrEmpty(findFileInfo.MusicAlbumArtist))
                                            {
                                                findFileInfo.MusicAlbumArtist = UnknownArtistText;
                                            }
                                            break;
                                        }
                                    case FindKind.Photo:
                                        {
                                            Object v = reader.GetValue(i);
                                            // A size is kept only when the index returns an int or
                                            // uint; otherwise PixelWidth is not set. A uint above
                                            // Int32.MaxValue makes Convert.ToInt32 throw, and the
                                            // row is dropped.
                                            if (v is int || v is uint)
                                            {
                                                findFileInfo.PixelWidth = Convert.ToInt32(v);
                                            }
                                            break;
                                        }
                                    case FindKind.Video:
                                    case FindKind.RecordedTV:
                                        {
                                            Object v = reader.GetValue(i);
                                            if (v != null && v is DateTime)
                                            {
                                                // For video kinds column 6 is System.DateModified,
                                                // handled like a photo's column 5 but without
                                                // touching PhotoDateTaken.
                                                DateTime dateModified = (DateTime)v;
                                                findFileInfo.ModifiedDate = dateModified.ToLocalTime();
                                            }
                                            else
                                            {
                                                findFileInfo.ModifiedDate = File.GetLastWriteTime(findFileInfo.Url);
                                            }
                                            break;
                                        }
                                }
                                break;
                            case 7:
                                switch (options.Kind)
                                {
                                    case FindKind.Audio:
                                        {
                                            findFileInfo.MusicAlbumTitle = reader.GetValue(i).ToString();
                                            if (String.IsNullOrEmpty(findFileInfo.MusicAlbumTitle))
                                            {
                                                findFileInfo.MusicAlbumTitle = UnknownAlbumText;
                                            }
                                            break;
                                        }
                                    case FindKind.Photo:
                                        {
                                            Object v = reader.GetValue(i);
                                            if (v is int || v is uint)
                                            {
                                                findFileInfo.PixelHeight = Convert.ToInt32(v);
                                            }
                                            break;
                                        }
                                    case FindKind.Video:
                                    case FindKind.RecordedTV:
                                        {
                                            Object v = reader.GetValue(i);
                                            if (v is int || v is uint)
                                            {
                                                findFileInfo.PixelWidth = Convert.ToInt32(v);
                                            }
                                            break;
                                        }
                                }
                                break;
                            case 8:
                                switch (options.Kind)
                                {
                                    case FindKind.Photo:
                                        {
                                            Object v = reader.GetValue(i);
                                            if (v != null && v is DateTime)
                                            {
                                                DateTime dateTaken = (DateTime)v;
                                                findFileInfo.PhotoDateTaken = dateTaken.ToLocalTime();
                                            }
                                            break;
                                        }
                                    case FindKind.Video:
                                    case FindKind.RecordedTV:
                                        {
                                            Object v = reader.GetValue(i);
                                            if (v is int || v is uint)
                                            {
                                                findFileInfo.PixelHeight = Convert.ToInt32(v);
                                            }
                                            break;
                                        }
                                    case FindKind.Audio:
                                        {
                                            Object v = reader.GetValue(i);
                                            // For audio, column 8 is System.Title; when it is a
                                            // string, it replaces the display name read from
                                            // column 0.
                                            if (v is String)
                                            {
                                                findFileInfo.ItemNameDisplay = (String)v;
                                            }
                                            break;
                                        }
                                }
                                break;
                        }
                    }

                    // The FileItem is added only after all columns were read without an exception.
                    FileItem item = new FileItem(findFileInfo, options);
                    items.Add(item);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
    }

}
