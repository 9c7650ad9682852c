/*
 * Holds process-wide static settings for the maintenance-plan layer: an optional logger, fixed
 * unit names and T-SQL script fragments, the designer identifiers, and the application's name and
 * icon. The WriteLog overloads forward to the assigned ILogHelper and do nothing while Logger is
 * null, so callers may log before a logger is set. ApplicationName is worked out from the running
 * executable's path on a read that finds it empty, and IsLiteSpeedApplication is derived from it.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Drawing;

using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.Interfaces.Enumerations;
using Quest.Shared.Log;

namespace Quest.MaintenancePlan.PL
{
  public static class Settings
  {
    #region Logging
    private static ILogHelper logger = null;

    public static ILogHelper Logger
    {
      get
      {
        return logger;
      }
      set
      {
        logger = value;
      }
    }

    public static void WriteLog( string message, EnumSeverity severity )
    {
      WriteLog( message, severity, string.Empty );
    }

    /// <summary>
    /// Both exception overloads write the exception through WriteErrorToLog; severity and unitName
    /// are not consulted.
    /// </summary>
    public static void WriteLog( Exception ex, EnumSeverity severity )
    {
      if ( logger != null )
      {
        logger.WriteErrorToLog( ex );
      }
    }

    public static void WriteLog( Exception ex, EnumSeverity severity, string unitName )
    {
      if ( logger != null )
      {
        logger.WriteErrorToLog( ex );
      }
    }

    /// <summary>
    /// Maps severity to a logger call. unitName is accepted but not used, and a severity other than
    /// the three listed cases writes nothing.
    /// </summary>
    public static void WriteLog( string message, EnumSeverity severity, string unitName )
    {
      if ( logger != null )
      {
        switch ( severity )
        {
          case EnumSeverity.Note:
            logger.WriteInfoToLog( message );
            break;
          case EnumSeverity.Warning:
            logger.WriteWarningToLog( message );
            break;
          case EnumSeverity.Error:
            logger.WriteWarningToLog( message );
            break;
        }
      }
    }
    #endregion

    #region constants
    private const int MAX_PATH_LENGTH = 1024;

    internal static string ADOHelperUnitName
    {
      get
      {
        return "ADO Utils PL";
      }
    }

    internal static string UtilsDateTimeFormatUnitName
    {
      get
      {
        return "Utils Datetime format PL";
      }
    }

    internal static string ConnectionPropertiesUnitName
    {
      get
      {
        return "Connection Properties PL";
      }
    }

    internal static string BrowsHelperUnitName
    {
      get
      {
        return "Browse Folders/Files Helper PL";
      }
    }

    internal static string SharePropertiesUnitName
    {
      get
      {
        return "Share Server Properties PL";
      }
    }

    internal static string MaintenancePlanPropertiesUnitName
    {
      get
      {
        return "Database Maintenance Plan Properties PL";
      }
    }

    internal static string ScriptNewLine
    {
      get
      {
        return Environment.NewLine;
      }
    }

    /// <summary>
    /// Newline, GO, newline: puts GO on a line by itself so generated script text is split into
    /// separate batches.
    /// </summary>
    internal static string ScriptDivider
    {
      get
      {
        return ScriptNewLine + "GO" + ScriptNewLine;
      }
    }

    internal static string LocalConnectionName
    {
      get { return "Local server connection"; }
    }

    internal const string designer = "mp.designer-1.0";

    /// <summary>
    /// The first entry is this library's own designer identifier.
    /// </summary>
    internal static readonly List<string> designers = new List<string>() { Settings.designer, "litespeed", "toad" };

    public static Icon ApplicationIcon { get; set; }

    public static string ApplicationName
    {
      get
      {
        lock ( applicationName )
        {
          // The lookup runs only while the name is empty. A failed lookup is retried on the next
          // read, and a value set through the setter is never overwritten.
          if ( string.IsNullOrEmpty( applicationName ) )
            try
            {
              // With a zero module handle, GetModuleFileName writes the current process's
              // executable path into the buffer and returns the count of characters written, so
              // the Substring below cuts off the unused padding.
              var exePath = new string( '\0', MAX_PATH_LENGTH );
              var result = GetModuleFileName( 0, exePath, MAX_PATH_LENGTH );
              if ( result != 0 )
              {
                applicationName = Path.GetFileNameWithoutExtension( exePath.Substring( 0, result ) );
                // Strips the second extension left by the Visual Studio hosting process: for
                // LiteSpeed.vshost.exe the first step gives LiteSpeed.vshost and this step gives
                // LiteSpeed.
                if ( string.Compare( Path.GetExtension( applicationName ), ".vshost", true ) == 0 )
                  applicationName = Path.GetFileNameWithoutExtension( applicationName );
              }
            }
            catch ( Exception )
            {
            }
        }
        return applicationName;
      }
      set
      {
        applicationName = value;
      }
    }

    public static bool IsLiteSpeedApplication
    {
      get
      {
        // The compare ignores case, so litespeed or LITESPEED also match.
        return ( string.Compare( ApplicationName, "LiteSpeed", true ) == 0 );
      }
    }
    #endregion

    internal static string ReportingTaskLogFileName2k = "LOG";
    private static string applicationName = string.Empty;
    private static bool pooling = true;
    public static bool Pooling { get { return pooling; } set { pooling = value; } }

    [DllImport( "kernel32.dll", EntryPoint = "GetModuleFileNameW", SetLastError = true, CharSet = CharSet.Auto )]
    internal static extern int GetModuleFileName(int hModule, [MarshalAs(UnmanagedType.LPWStr)] string lpFileName, int nBufferSize);
  }
}
