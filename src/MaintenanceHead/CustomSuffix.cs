/*
 * Models a date-and-time suffix for backup file names and converts it between three forms. The
 * first is a .NET date format string (FormatDate). The second is separate day, month, year and
 * divider parts with an ordering (SuffixType). The third is a %-placeholder template
 * (ConvertToTemplate). Setting FormatDate parses the string into the parts, and reading it
 * rebuilds the string from them, always ending in "Hmmss". A per-user registry value supplies the
 * format when FormatDate is set to null or empty, and SetToDefault writes the current format back
 * there. The List* properties feed pick lists, and ToString renders Display with the current time.
 */
using System;
using System.Collections.Generic;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.Core;
using Quest.MaintenancePlan.PL.Utils;
using Quest.MaintenancePlan.PL.Utils.Objects;

namespace Quest.MaintenancePlan.PL.MaintenanceHead {
  [ClassEditGUI ("Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.CustomSuffixEditUI")]
  public class CustomSuffix : Element {
    public enum FormatSuffix {
      MDY,
      DMY,
      YMD
    }

    /// <summary>
    /// Parses suffix through a throwaway instance, so an empty suffix falls back to the stored
    /// default. Trace "yyyy-MM-dd": year length 4 gives %Y, month "mm" of length 2 gives %m, day
    /// gives %d, the divider is "-" and the order is YMD. The result is
    /// "%D_%T_%Y-%m-%d-%H%M%S.%EXT%". The divider follows every date part, including the last, and
    /// with no divider the parts run together.
    /// </summary>
    public static string ConvertToTemplate (string suffix) {
      string bf = string.Empty;
      CustomSuffix cs = new CustomSuffix () {FormatDate = suffix};
      int len = cs.FmtYear.Length;
      string rp_y = len > 2 ? "%Y" : "%y";
      len = cs.FmtMonth.Length;
      string rp_m;
      switch (len) {
        case 3:
          rp_m = "%b";
          break;
        case 4:
          rp_m = "%B";
          break;
        default:
          rp_m = "%m";
          break;
      }
      len = cs.FmtDay.Length;
      string rp_d;
      switch (len) {
        case 3:
          rp_d = "%a";
          break;
        case 4:
          rp_d = "%A";
          break;
        default:
          rp_d = "%d";
          break;
      }

      switch (cs.SuffixType) {
        case FormatSuffix.DMY:
          bf += String.Format ("%D_%T_{1}{0}{2}{0}{3}{0}", cs.CharDivider, rp_d, rp_m, rp_y);
          break;
        case FormatSuffix.MDY:
          bf += String.Format ("%D_%T_{1}{0}{2}{0}{3}{0}", cs.CharDivider, rp_m, rp_d, rp_y);
          break;
        case FormatSuffix.YMD:
          bf += String.Format ("%D_%T_{1}{0}{2}{0}{3}{0}", cs.CharDivider, rp_y, rp_m, rp_d);
          break;
      }

      return bf + "%H%M%S.%EXT%";
    }

    /// <summary>
    /// Builds pick-list entries of ch repeated one to four times. For years the three-character
    /// entry is removed, leaving "y", "yy" and "yyyy".
    /// </summary>
    private static NamedDescription[] Template (char ch, bool year) {
      List<NamedDescription> list = new List<NamedDescription> ();
      for (int i = 1; i < 5; i++) {
        string s = new string (ch, i);
        list.Add (new NamedDescription (s, s));
      }

      if (year) list.RemoveAt (2);

      return list.ToArray ();
    }

    /// <summary>
    /// Returns the stored per-user string when the key opens and the value is non-empty, and
    /// otherwise the built-in "yyyyMMddHmm".
    /// </summary>
    private static string GetDefaultFormatSuffix () {
      string def = "yyyyMMddHmm";
      using (RegistryHelper hlp = new RegistryHelper (RootKey.CurrentUser, 0x20019u)) {
        if (hlp.OpenKey (@"Software\Velrotia\SqlLiteSpeed\SQLLiteSpeed")) {
          string value = hlp.GetString ("defaultBackupFormat");
          if (!string.IsNullOrEmpty (value)) def = value;
        }
      }

      return def;
    }

    /// <summary>
    /// Writes nothing when value is empty or equals the built-in default ignoring case, so choosing
    /// the built-in format leaves any earlier stored value in place.
    /// </summary>
    private static void SetDefaultFormatSuffix (string value) {
      if (!IsDefaultSuffix (value)) {
        using (RegistryHelper hlp = new RegistryHelper (RootKey.CurrentUser, 0x20006u)) {
          if (hlp.OpenKey (@"Software\Velrotia\SqlLiteSpeed\SQLLiteSpeed", true))
            hlp.SetString ("defaultBackupFormat", value ?? string.Empty);
        }
      }
    }

    public static bool IsDefaultSuffix (string value) {
      return (string.IsNullOrEmpty (value) || string.Compare (value, "yyyyMMddHmm", true) == 0);
    }

    public void SetToDefault () {
      SetDefaultFormatSuffix (FormatDate);
    }

    public static string DefaultSuffix {
      get { return GetDefaultFormatSuffix (); }
    }

    /// <summary>
    /// Null becomes empty, and the comparison ignores case, so a change of case alone keeps the old
    /// value and raises no notification. The same holds for FmtDay, FmtMonth, FmtYear and Display.
    /// </summary>
    public string CharDivider {
      get { return charDivider; }
      set {
        if (value == null) value = string.Empty;
        if (string.Compare (value, charDivider, true) != 0) {
          charDivider = value;
          OnPropertyChanged ();
        }
      }
    }

    public FormatSuffix SuffixType {
      get { return suffixType; }
      set {
        if (suffixType != value) {
          suffixType = value;
          OnPropertyChanged ();
        }
      }
    }

    /// <summary>
    /// Rebuilds a .NET custom date format from the parts. Month is uppercased because FmtMonth
    /// returns lowercase, and "mm" in a .NET format means minutes. With the field defaults (YMD,
    /// divider not in use) the result is "yyyyMMddHmmss". With UseCharDivider on and "_" it becomes
    /// "yyyy_MM_dd_Hmmss".
    /// </summary>
    public string FormatDate {
      get {
        string res = string.Empty;
        string div = useCharDivider ? charDivider : string.Empty;
        switch (SuffixType) {
          case FormatSuffix.DMY:
            res = FmtDay + div + FmtMonth.ToUpper () + div + FmtYear;
            break;
          case FormatSuffix.MDY:
            res = FmtMonth.ToUpper () + div + FmtDay + div + FmtYear;
            break;
          case FormatSuffix.YMD:
            res = FmtYear + div + FmtMonth.ToUpper () + div + FmtDay;
            break;
        }

        return res + div + "Hmmss";
      }
      set {
        // Each character is scanned: 'd', 'M' and 'y' append to their part and record their last
        // index, while H, m and s are skipped. Any other character becomes the divider, and the
        // last one seen wins. Fields are written directly, so only SuffixType and the final call
        // raise notifications.
        value = (string.IsNullOrEmpty (value)) ? GetDefaultFormatSuffix () : value;
        fmtDay = fmtMonth = fmtYear = charDivider = string.Empty;
        int dd_p = 0;
        int mm_p = 0;
        int yy_p = 0;
        for (int i = 0; i < value.Length; i++) {
          char ch = value[i];
          switch (ch) {
            case 'd':
              fmtDay += ch;
              dd_p = i;
              break;
            case 'M':
              fmtMonth += ch;
              mm_p = i;
              break;
            case 'y':
              fmtYear += ch;
              yy_p = i;
              break;
            default:
              if ("Hms".IndexOf (ch) < 0) {
                charDivider = new string (ch, 1);
              }

              break;
          }
        }

        useCharDivider = !string.IsNullOrEmpty (charDivider);
        // The order is chosen from the last positions. In "ddMMyyyy", day 1 comes before month 3,
        // giving DMY. In "yyyyMMdd", day 7 follows month 5 and year 3 precedes it, giving YMD. In
        // "MMddyyyy" neither test holds, giving MDY.
        if (dd_p < mm_p) {
          SuffixType = FormatSuffix.DMY;
        } else if (yy_p < mm_p) {
          SuffixType = FormatSuffix.YMD;
        } else {
          SuffixType = FormatSuffix.MDY;
        }

        OnPropertyChanged ();
      }
    }

    public string FmtDay {
      get { return fmtDay; }
      set {
        if (value == null) value = string.Empty;
        if (string.Compare (value, fmtDay, true) != 0) {
          fmtDay = value;
          OnPropertyChanged ();
        }
      }
    }

    public string FmtMonth {
      // Stores any case but returns lowercase, so ConvertToTemplate's length checks and
      // FormatDate's ToUpper always start from the same case.
      get { return fmtMonth.ToLower (); }
      set {
        if (value == null) value = string.Empty;
        if (string.Compare (value, fmtMonth, true) != 0) {
          fmtMonth = value;
          OnPropertyChanged ();
        }
      }
    }

    public string FmtYear {
      get { return fmtYear; }
      set {
        if (value == null) value = string.Empty;
        if (string.Compare (value, fmtYear, true) != 0) {
          fmtYear = value;
          OnPropertyChanged ();
        }
      }
    }

    public bool UseCharDivider {
      get { return useCharDivider; }
      set {
        if (value != useCharDivider) {
          useCharDivider = value;
          OnPropertyChanged ();
        }
      }
    }

    public string Display {
      get { return display; }
      set {
        if (value == null) value = string.Empty;
        if (string.Compare (value, display, true) != 0) {
          display = value;
          OnPropertyChanged ();
        }
      }
    }

    public System.Collections.IList ListDay {
      get { return Template ('d', false); }
    }

    public System.Collections.IList ListMonth {
      get { return Template ('m', false); }
    }

    public System.Collections.IList ListYear {
      get { return Template ('y', true); }
    }

    public System.Collections.IList ListSuffixType {
      get {
        return new[] {
          new NamedDescription ("month day year", FormatSuffix.MDY),
          new NamedDescription ("day month year", FormatSuffix.DMY),
          new NamedDescription ("year month day", FormatSuffix.YMD)
        };
      }
    }

    public System.Collections.IList ListCharDivider {
      get {
        return new[] {
          new NamedDescription (" ", " "),
          new NamedDescription ("-", "-"),
          new NamedDescription ("_", "_")
        };
      }
    }

    /// <summary>
    /// Display is a composite format whose {0} receives the current local time formatted with
    /// FormatDate. The default gives "&lt;Database&gt;_&lt;Type&gt;_", then the timestamp, then
    /// ".&lt;Ext&gt;".
    /// </summary>
    public override string ToString () {
      return string.Format (Display, DateTime.Now.ToString (FormatDate));
    }

    /// <summary>
    /// useCharDivider starts false, so the "_" divider is held but left out of FormatDate until it
    /// is enabled.
    /// </summary>
    private string fmtDay = "dd";
    private string fmtMonth = "mm";
    private string fmtYear = "yyyy";
    private FormatSuffix suffixType = FormatSuffix.YMD;
    private string charDivider = "_";
    private bool useCharDivider;
    private string display = "<Database>_<Type>_{0}.<Ext>";
  }
}
