/*
 * Path validators that return null when the input is valid and an error message otherwise. An
 * optional prefix is put before most messages. Any exception from path parsing or file-system
 * checks is turned into a message, so none reaches the caller.
 */
using System;
using System.IO;

namespace Utils {
    public class ValidationFunctions {
        #region Validators

        /// <summary>
        /// Null or empty input fails first. Next the path must be rooted, and GetFullPath must be
        /// able to parse it. Example: "C:\\a" gives null, while "a\\b" gives "not absolute".
        /// </summary>
        public static string ValidateAbsolutePath( string s, string msgPrefix = null ) {
            var msg = string.IsNullOrWhiteSpace( msgPrefix ) ? "" : msgPrefix;
            if ( string.IsNullOrEmpty( s ) ) {
                return msg + "Empty path is not valid";
            }
            try {
                if ( !Path.IsPathRooted( s ) ) {
                    return msg + "Provided path is not absolute.";
                }
                Path.GetFullPath(s);
                return null;
            } catch ( Exception ) {
                return msg + "Provided path is invalid.";
            }
        }


        /// <summary>
        /// Valid when the root of the path, such as "C:\\", exists as a directory.
        /// </summary>
        public static string ValidateDrive( string s, string msgPrefix = null ) {
            var msg = string.IsNullOrWhiteSpace( msgPrefix ) ? "" : msgPrefix;
            if ( string.IsNullOrEmpty( s ) ) {
                return msg + "Empty path is not valid";
            }
            try {
                string pathRoot = Path.GetPathRoot( s );
                if ( !Directory.Exists( pathRoot ) ) {
                    return string.Format( "Drive {0} not found or not accessible", pathRoot );
                }
                return null;
            } catch ( Exception ) {
                return msg + "Provided path is invalid.";
            }
        }


        /// <summary>
        /// Empty input is valid unless isEmptyValid is false. A null message adds nothing to the
        /// text. Otherwise the directory must be rooted and must exist.
        /// </summary>
        public static string ValidateAbsoluteDirectory( string dir, bool isEmptyValid = true, string message = null ) {
            // empty could be valid, see #346
            if ( string.IsNullOrEmpty( dir ) ) {
                if ( !isEmptyValid ) {
                    return message + "Empty directory is not valid. ";
                }
                return null;
            }

            try {
                if ( !Path.IsPathRooted( dir ) ) {
                    return message + "Provided dir is not an absolute path.";
                }
            } catch ( ArgumentException ) {
                return message + "Path contains invalid characters";
            }

            try {
                return !Directory.Exists( Path.GetFullPath( dir ) ) ? message + "Directory doesn't exist." : null;
            } catch ( Exception e ) {
                return message + "Directory does not exist. " + e.Message;
            }
        }

        /// <summary>
        /// Empty input is valid when isEmptyFileValid is true. Otherwise only File.Exists decides,
        /// so a relative name is checked against the current directory.
        /// </summary>
        public static string ValidateAbsoluteFile( string filename, bool isEmptyFileValid = true ) {
            return !string.IsNullOrEmpty( filename ) || !isEmptyFileValid
                ? File.Exists( filename ) ? null : "Provided filename does not exists!"
                : null;
        }

        #endregion
    } // ReSharper disable UnusedMember.Global
}
