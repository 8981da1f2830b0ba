using System;
using System.IO;
using BrinoRix.Services;

namespace BrinoRix.Utilities
{
    /// <summary>
    /// Wrapper around System.IO.File that never throws to the caller: every method logs failures to
    /// the error log and returns a FileActionState alongside its result, so callers must check
    /// Item2 rather than rely on exceptions.
    /// </summary>
    internal static class FileUtils
    {
        /// <summary>
        /// Check if file path is valid and exists
        /// </summary>
        /// <param name="path">File full path.</param>
        /// <returns>Tuple: Item 1: True if file exists, item 2: file action state.</returns>
        public static (bool, FileActionState) Exists(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Exists), "File path is null or empty.", string.Empty);
                    return (false, FileActionState.NULL_OR_EMPTY_PATH);
                }

                // File.Exists itself returns false instead of throwing for missing files, bad
                // paths or denied access, so a false Item1 here still comes with SUCCESS; the
                // catch blocks below only cover whatever the framework might still throw.
                return (File.Exists(path), FileActionState.SUCCESS);
            }
            catch (FileNotFoundException exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Exists), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.FILE_NOT_FOUND);
            }
            catch (UnauthorizedAccessException exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Exists), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNAUTHORIZED_ACCESS);
            }
            catch (Exception exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Exists), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNKNOWN_EXCEPTION);
            }
        }

        /// <summary>
        /// Opens a text file, reads all text in file, then closes the file.
        /// </summary>
        /// <param name="path">File full path.</param>
        /// <returns>Tuple: Item 1: string of text in file, Item 2: file action state.</returns>
        public static (string, FileActionState) ReadAllText(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(ReadAllText), "File path is null or empty.", string.Empty);
                    return (string.Empty, FileActionState.NULL_OR_EMPTY_PATH);
                }

                // A missing file returns FILE_NOT_FOUND without an error log entry, unlike the
                // null or empty path case, so "not found" is treated as an expected outcome rather
                // than an error.
                if (!Exists(path).Item1)
                    return (string.Empty, FileActionState.FILE_NOT_FOUND);

                // The file can still vanish or be locked between the existence check and this
                // read; that case falls through to the generic catch and reports UNKNOWN_EXCEPTION
                // rather than FILE_NOT_FOUND.
                return (File.ReadAllText(path), FileActionState.SUCCESS);
            }
            catch (UnauthorizedAccessException exception)
            {
                // Denied access is reported separately from other failures so the caller can tell
                // a permission problem from a corrupt or busy file.
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(ReadAllText), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (string.Empty, FileActionState.UNAUTHORIZED_ACCESS);
            }
            catch (Exception exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(ReadAllText), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (string.Empty, FileActionState.UNKNOWN_EXCEPTION);
            }
        }

        /// <summary>
        /// Writes a string array to a file, then closes the file. And overwrites any existing related file.
        /// </summary>
        /// <param name="path">File full path.</param>
        /// <param name="lines">string array.</param>
        /// <returns>Tuple: Item 1: True if success, Item 2: file action state.</returns>
        public static (bool, FileActionState) WriteAllLines(string path, string[] lines)
        {
            try
            {
                // Only the path is checked; a null lines array is left to File.WriteAllLines and
                // ends up as UNKNOWN_EXCEPTION through the generic catch.
                if (string.IsNullOrEmpty(path))
                {
                    LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(WriteAllLines), "File path is null or empty.", string.Empty);
                    return (false, FileActionState.NULL_OR_EMPTY_PATH);
                }

                // Overwrites an existing file; a missing target directory is not created and
                // surfaces as UNKNOWN_EXCEPTION.
                File.WriteAllLines(path, lines);

                return (true, FileActionState.SUCCESS);
            }
            catch (UnauthorizedAccessException exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(WriteAllLines), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNAUTHORIZED_ACCESS);
            }
            catch (Exception exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(WriteAllLines), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNKNOWN_EXCEPTION);
            }
        }

        /// <summary>
        /// Opens a binary file, reads the contents of the file into a byte array, and then closes the file.
        /// </summary>
        /// <param name="path">File full path.</param>
        /// <returns>Tuple: Item 1: Array of bytes from file, Item 2: file action state.</returns>
        public static (byte[], FileActionState) ReadAllBytes(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(ReadAllBytes), "File path is null or empty.", string.Empty);
                    // Failures return an empty array rather than null, so callers can read Length
                    // without a null check but must use Item2 to tell an empty file from a failed
                    // read.
                    return (Array.Empty<byte>(), FileActionState.NULL_OR_EMPTY_PATH);
                }

                if (!Exists(path).Item1)
                    return (Array.Empty<byte>(), FileActionState.FILE_NOT_FOUND);

                return (File.ReadAllBytes(path), FileActionState.SUCCESS);
            }
            catch (UnauthorizedAccessException exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(ReadAllBytes), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (Array.Empty<byte>(), FileActionState.UNAUTHORIZED_ACCESS);
            }
            catch (Exception exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(ReadAllBytes), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (Array.Empty<byte>(), FileActionState.UNKNOWN_EXCEPTION);
            }
        }

        /// <summary>
        /// Creates a new file, writes the specified string to the file, and then closes the file. If the target file already exists, it is overwritten.
        /// </summary>
        /// <param name="path">File full path.</param>
        /// <param name="text">Text string to be written into file.</param>
        /// <returns>Tuple: Item 1: True if success, Item 2: file action state.</returns>
        public static (bool, FileActionState) WriteAllText(string path, string text)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(WriteAllText), "File path is null or empty.", string.Empty);
                    return (false, FileActionState.NULL_OR_EMPTY_PATH);
                }

                // Overwrites any existing file at the path; a null text writes an empty file.
                File.WriteAllText(path, text);

                return (true, FileActionState.SUCCESS);
            }
            catch (UnauthorizedAccessException exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(WriteAllText), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNAUTHORIZED_ACCESS);
            }
            catch (Exception exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(WriteAllText), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNKNOWN_EXCEPTION);
            }
        }

        /// <summary>
        /// Copies an existing file to a new file. Overwriting a file of the same name is allowed.
        /// </summary>
        /// <param name="sourcePath">Source file full path.</param>
        /// <param name="destinationPath">Destination file full path.</param>
        /// <param name="overwrite">True if the destination file can be overwritten, otherwise False.</param>
        /// <returns>Tuple: Item 1: True if success, Item 2: file action state.</returns>
        public static (bool, FileActionState) Copy(string sourcePath, string destinationPath, bool overwrite = false)
        {
            try
            {
                // Both paths must be non-empty; the single log message does not say which one was
                // empty.
                if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(destinationPath))
                {
                    LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Copy), "File path is null or empty.", string.Empty);
                    return (false, FileActionState.NULL_OR_EMPTY_PATH);
                }

                if (!Exists(sourcePath).Item1)
                    return (false, FileActionState.FILE_NOT_FOUND);

                // With overwrite false (the default), an existing destination makes File.Copy
                // throw IOException, which is reported as UNKNOWN_EXCEPTION, not ALREADY_EXISTS.
                File.Copy(sourcePath, destinationPath, overwrite);

                return (true, FileActionState.SUCCESS);
            }
            catch (UnauthorizedAccessException exception)
            {
                // Only the source path is logged, so a failure caused by the destination shows the
                // source in the log.
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Copy), $"File path: {sourcePath} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNAUTHORIZED_ACCESS);
            }
            catch (Exception exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Copy), $"File path: {sourcePath} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNKNOWN_EXCEPTION);
            }
        }

        /// <summary>
        /// Moves a specified file to a new location, providing the option to specify a new file name.
        /// </summary>
        /// <param name="sourcePath">Source file full path.</param>
        /// <param name="destinationPath">Destination file full path.</param>
        /// <returns>Tuple: Item 1: True if success, Item 2: file action state.</returns>
        public static (bool, FileActionState) Move(string sourcePath, string destinationPath)
        {
            try
            {
                if (string.IsNullOrEmpty(sourcePath) || string.IsNullOrEmpty(destinationPath))
                {
                    LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Move), "File path is null or empty.", string.Empty);
                    return (false, FileActionState.NULL_OR_EMPTY_PATH);
                }

                if (!Exists(sourcePath).Item1)
                    return (false, FileActionState.FILE_NOT_FOUND);

                // File.Move takes no overwrite flag here, so an existing destination throws and
                // comes back as UNKNOWN_EXCEPTION.
                File.Move(sourcePath, destinationPath);

                return (true, FileActionState.SUCCESS);
            }
            catch (UnauthorizedAccessException exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Move), $"File path: {sourcePath} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNAUTHORIZED_ACCESS);
            }
            catch (Exception exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Move), $"File path: {sourcePath} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNKNOWN_EXCEPTION);
            }
        }

        /// <summary>
        /// Deletes the specified file.
        /// </summary>
        /// <param name="path">File full path.</param>
        /// <returns>Tuple: Item 1: True if success, Item 2: file action state.</returns>
        public static (bool, FileActionState) Delete(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Delete), "File path is null or empty.", string.Empty);
                    return (false, FileActionState.NULL_OR_EMPTY_PATH);
                }

                // Deleting a file that is not there reports FILE_NOT_FOUND with false, even though
                // File.Delete alone would silently succeed.
                if (!Exists(path).Item1)
                    return (false, FileActionState.FILE_NOT_FOUND);

                File.Delete(path);

                return (true, FileActionState.SUCCESS);
            }
            catch (UnauthorizedAccessException exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Delete), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNAUTHORIZED_ACCESS);
            }
            catch (Exception exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Delete), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (false, FileActionState.UNKNOWN_EXCEPTION);
            }
        }

        /// <summary>
        /// Creates or overwrites a file in the specified path.
        /// </summary>
        /// <param name="path">File full path.</param>
        /// <returns>Tuple: Item 1: FileStream must be cleaned using a method such as Dispose in order to dispose of any unmanaged resources it uses, Item 2: file action state.</returns>
        public static (FileStream, FileActionState) Create(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Create), "File path is null or empty.", string.Empty);
                    return (null, FileActionState.NULL_OR_EMPTY_PATH);
                }

                // Unlike File.Create, this refuses to replace an existing file and returns
                // ALREADY_EXISTS with a null stream.
                if (Exists(path).Item1)
                    return (null, FileActionState.ALREADY_EXISTS);

                // On SUCCESS the caller owns the open FileStream and must dispose it; on every
                // other state Item1 is null.
                return (File.Create(path), FileActionState.SUCCESS);
            }
            catch (UnauthorizedAccessException exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Create), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (null, FileActionState.UNAUTHORIZED_ACCESS);
            }
            catch (Exception exception)
            {
                LogService.WriteToErrorLog(typeof(FileUtils).ToString(), nameof(Create), $"File path: {path} . Error Message: {exception.Message}", exception.StackTrace);
                return (null, FileActionState.UNKNOWN_EXCEPTION);
            }
        }
    }
}
