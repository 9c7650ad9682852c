/*
 * Holds a set of name patterns and applies them to a candidate list, keeping or dropping
 * candidates by wildcard mask or regular expression according to SelectedType. Patterns go in and
 * out through Add and Remove, which raise change notifications, and ResultList filters List
 * against them. Alongside, a most-recent-first history of up to ten entered patterns is kept for
 * each pattern type and upper-cased Instance name. It is reloaded from the current user's registry
 * when the type or instance changes and written back when Free runs.
 */
using System;
using System.Collections;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Quest.MaintenancePlan.PL.Attributes;
using Quest.MaintenancePlan.PL.MaintenanceTask;
using Quest.MaintenancePlan.PL.Core;

namespace Quest.MaintenancePlan.PL.Utils.Objects
{
  [Serializable()]
  [ClassEditGUI( "Quest.MaintenancePlan.dll", "Quest.MaintenancePlan.UI.Dialogs.WildCardEditUI" )
  ]
  public class Wildcard : Element
  {
    private const int HistoryLength = 10;
    private readonly ArrayList array = new ArrayList();
    private ArrayList allList;
    private readonly ArrayList history = new ArrayList();
    private WildcardSelectedType selectedType;
    private string instance = string.Empty;

    /// <summary>
    /// Valid only when the base check passes and at least one pattern is present.
    /// </summary>
    protected override bool GetValidate()
    {
      return base.GetValidate() &&
        Array.Count > 0;
    }

    [Order( 1 )]
    [System.ComponentModel.DefaultValue( WildcardSelectedType.ExcludeMask )]
    public WildcardSelectedType SelectedType
    {
      get { return selectedType; }
      // Changing the type replaces History with the stored entries for the new type and the
      // current instance.
      set
      {
        if ( selectedType != value )
        {
          selectedType = value;
          LoadHistory( selectedType, history );
          OnPropertyChanged();
        }
      }
    }

    [Order( 2 )]
    public ArrayList Array
    {
      get { return array; }
      set
      {
        // The guard matters because assigning the list to itself would clear it before AddRange
        // copied from it, leaving it empty. Other lists are copied into the existing instance, so
        // the getter always returns the same reference.
        if ( !ReferenceEquals( array, value ) )
        {
          array.Clear();
          if ( value != null )
            array.AddRange( value );

          OnPropertyChanged();
        }
      }
    }

    [Order( 3 )]
    public string Instance
    {
      get { return instance; }
      set
      {
        // Null becomes empty and the name is upper-cased. The compare ignores case, so a change of
        // case alone neither reloads history nor notifies.
        value = ( value ?? String.Empty ).ToUpper();
        if ( string.Compare( value, instance, true ) != 0 )
        {
          instance = value;
          LoadHistory( selectedType, history );
          OnPropertyChanged();
        }
      }
    }

    public ArrayList List
    {
      get { return allList; }
      set
      {
        allList = value;
      }
    }

    public IList History
    {
      get { return history; }
    }

    #region Array operation
    /// <summary>
    /// In the regex modes an invalid pattern throws from the Regex constructor before anything
    /// changes. After that the pattern moves to the front of History even when it is already in
    /// Array, in which case the method returns false without notifying.
    /// </summary>
    public bool Add( string add )
    {
      #region Validate RegExp
      switch ( SelectedType )
      {
        case WildcardSelectedType.ExcludeRegex:
        case WildcardSelectedType.IncludeRegex:
          new Regex( add );
          break;
      }
      #endregion

      int indexHistory = history.IndexOf( add );
      if ( indexHistory >= 0 )
        history.RemoveAt( indexHistory );

      // Trimming to nine before inserting caps History at ten: with ten entries and a new pattern,
      // the oldest is dropped and the new one goes to index 0.
      while ( history.Count >= HistoryLength )
        history.RemoveAt( history.Count - 1 );

      if ( history.Count == 0 )
        history.Add( add );
      else
        history.Insert( 0, add );

      if ( Array.Contains( add ) )
        return false;

      Array.Add( add );

      OnPropertyChanged( "SelectedType" );
      return true;
    }

    public bool Remove( string add )
    {
      if ( !Array.Contains( add ) )
        return false;

      Array.Remove( add );
      OnPropertyChanged( "SelectedType" );
      return true;
    }

    /// <summary>
    /// A non-empty selected is applied as the only pattern; otherwise all of Array is used.
    /// Candidates are compared by their ToString text. Include modes keep a candidate that any
    /// pattern matches, and exclude modes start from a copy of List and remove each candidate that
    /// any pattern matches. For example, List {db1, db2, tmp} with ExcludeRegex and pattern ^db
    /// gives {tmp}. A null List, or no patterns in an include mode, gives an empty result.
    /// </summary>
    public ArrayList ResultList( string selected )
    {
      var result = new ArrayList();
      var wilds = string.IsNullOrEmpty( selected ) ? Array : new ArrayList() { selected };
      if ( List != null )
      {
        switch ( SelectedType )
        {
          case WildcardSelectedType.ExcludeRegex:
          case WildcardSelectedType.IncludeRegex:
            var red = new Regex[wilds.Count];
            for ( int i = 0; i < wilds.Count; i++ )
              red[i] = new Regex( wilds[i].ToString() );

            switch ( SelectedType )
            {
              case WildcardSelectedType.IncludeRegex:
                foreach ( var o in allList )
                {
                  var x = o.ToString();
                  foreach ( var re in red )
                  {
                    if ( !re.IsMatch( x ) )
                      continue;

                    result.Add( o );
                    break;
                  }
                }

                break;

              case WildcardSelectedType.ExcludeRegex:
                result.AddRange( allList );
                // Walks backwards so RemoveAt does not shift items not yet visited.
                for ( int i = result.Count - 1; i > -1; i-- )
                {
                  var x = result[i].ToString();
                  foreach ( var re in red )
                  {
                    if ( !re.IsMatch( x ) )
                      continue;

                    result.RemoveAt( i );
                    break;
                  }
                }
                break;
            }
            break;

          case WildcardSelectedType.IncludeMask:
            foreach ( var o in allList )
            {
              string x = o.ToString();
              foreach ( var arrayItem in wilds )
              {
                if ( !CorePlanTask.PathMatchSpec( x, arrayItem.ToString() ) )
                  continue;

                result.Add( o );
                break;
              }
            }
            break;

          case WildcardSelectedType.ExcludeMask:
            result.AddRange( allList );
            for ( int i = result.Count - 1; i > -1; i-- )
            {
              string x = result[i].ToString();
              foreach ( var arrayItem in wilds )
              {
                if ( !CorePlanTask.PathMatchSpec( x, arrayItem.ToString() ) )
                  continue;

                result.RemoveAt( i );
                break;
              }
            }

            break;
        }
      }
      return result;
    }

    /// <summary>
    /// True for a non-empty pattern not yet in Array; unlike Add, it does not check regex syntax.
    /// </summary>
    public bool TestAdd( string add )
    {
      return !( string.IsNullOrEmpty( add ) ||
        Array.Contains( add ) );
    }
    #endregion

    #region History
    /// <summary>
    /// One registry subkey per pattern type, with the instance name as the value name under it, so
    /// each type and instance pair keeps its own history.
    /// </summary>
    [NonSerialized]
    [NotPersistent]
    private static readonly Dictionary<WildcardSelectedType, string> regEntry =
      new Dictionary<WildcardSelectedType, string>()
      {
        { WildcardSelectedType.ExcludeMask, @"Software\Velrotia\SqlLiteSpeed\ExcludeMask" },
        { WildcardSelectedType.ExcludeRegex, @"Software\Velrotia\SqlLiteSpeed\ExcludeRegex" },
        { WildcardSelectedType.IncludeMask, @"Software\Velrotia\SqlLiteSpeed\IncludeMask" },
        { WildcardSelectedType.IncludeRegex, @"Software\Velrotia\SqlLiteSpeed\IncludeRegex" }
      };


    private void LoadHistory( WildcardSelectedType regexType, ArrayList list )
    {
      // The list is cleared first, so with no Instance or on any registry failure the history ends
      // up empty; exceptions are swallowed.
      list.Clear();

      if ( string.IsNullOrEmpty( Instance ) )
        return;

      try
      {
        using ( var rh = new RegistryHelper( RootKey.CurrentUser, 131097 ) )
        {
          if ( rh.OpenKey( regEntry[regexType] ) )
          {
            list.AddRange( rh.GetStrings( Instance ) );
            rh.CloseKey();
          }
        }
      }
      catch
      {
      }
    }

    private void SaveHistory( WildcardSelectedType regexType, ArrayList list )
    {
      // Nothing is written without an Instance, and registry errors are swallowed rather than
      // passed on.
      if ( string.IsNullOrEmpty( Instance ) )
        return;

      try
      {
        using ( var rh = new RegistryHelper( RootKey.CurrentUser, 131078 ) )
        {
          if ( rh.OpenKey( regEntry[regexType], true ) )
          {
            rh.SetStrings( Instance, list.ToArray( typeof( string ) ) as string[] );
            rh.CloseKey();
          }
        }
      }
      catch
      {
      }
    }

    protected override void Free()
    {
      // History is saved before it is cleared; the other order would store an empty list.
      SaveHistory( selectedType, history );
      history.Clear();
      array.Clear();
      base.Free();
    }
    #endregion

    #region Presentation
    public string WilcardCaption
    {
      get
      {
        switch ( SelectedType )
        {
          case WildcardSelectedType.ExcludeMask:
          case WildcardSelectedType.IncludeMask:
            return "Wildcard Expression";

          default:
            return "Regular Expression";
        }
      }
    }
    #endregion
  }
}
