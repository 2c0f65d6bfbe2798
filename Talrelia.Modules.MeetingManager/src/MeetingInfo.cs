/*
 * Wraps one Database entry for display in the meeting list, and works out the name to show,
 * whether the database can be opened, and a message saying why not. Setting Checked publishes the
 * item through the event aggregator so that the list view model can re-evaluate its Next command.
 * The container resolves one instance for each database that is loaded.
 */
using System;
using Talrelia.Data;
using Microsoft.Practices.Composite.Events;

namespace Talrelia.Modules
{


  public class MeetingInfo
  {

    public bool _checked;

    Microsoft.Practices.Composite.Events.IEventAggregator _eventAggregator;

    public MeetingInfo(IEventAggregator eventAggregator)
    {
      _eventAggregator = eventAggregator;
    }

    public bool IsSelected { get; set; }

    public Database Database {get;set;}

    public String DatabaseName 
    { 
      get 
      {
        // Shows the database name without its "Talrelia_" prefix. With no Database set, the
        // shown name is empty.
        if (Database != null)
          return Database.DatabaseName.Substring("Talrelia_".Length); 
        else
          return string.Empty;
      } 
    }

    public String MeetingHost { get; set; }

    /// <summary>
    /// Databases that are Restoring count as openable, so they can be selected alongside those
    /// reported Ok.
    /// </summary>
    public bool DatabaseOpenable { get { return (Database != null && (Database.Accessibility == DatabaseAccessibility.Ok || Database.Accessibility == DatabaseAccessibility.Restoring)); } }
    public bool IsRestoring { get { return (Database != null && Database.Accessibility == DatabaseAccessibility.Restoring); } }
    public String MeetingDetails { get { return GetErrorString(); } }

    /// <summary>
    /// Expects Database to be set. Unlike DatabaseName, these messages use the full, untrimmed
    /// name.
    /// </summary>
    public String GetErrorString()
    {
      switch (Database.Accessibility)
      {
        case DatabaseAccessibility.DoesNotExist:
          return string.Format(Properties.Resources.DatabaseDoesNotExist, Database.DatabaseName, Database.AccessibilityErrorMessage);
        case DatabaseAccessibility.FailOnOpen:
          return string.Format(Properties.Resources.DatabaseFailOnOpen, Database.DatabaseName, Database.Error);
        case DatabaseAccessibility.IncorrectServicesVersion:
          return string.Format(Properties.Resources.DatabaseIncompatibleVersion, Database.DatabaseName, Database.TalreliaServicesVersion, Database.TalreliaServicesVersionCompatibleWithDatabase);
        case DatabaseAccessibility.Initialising:
          return string.Format(Properties.Resources.DatabaseInitialising, Database.DatabaseName);
        default:
          return string.Format(Properties.Resources.DatabaseUnknownError, Database.DatabaseName);
      }
    }

    

    /// <summary>
    /// Publishes on every set, even when the value does not change, and passes this item as the
    /// payload.
    /// </summary>
    public bool Checked { get { return _checked; } set { _checked = value;
                                                           _eventAggregator.GetEvent<MeetingListItemCheckedEvent>().Publish(this);
                                                        }}
  }
}
