/*
 * Carries the MappingManager and database name for a mapping. Both properties are internal, so
 * only code in the same assembly can read or set them, and both stay null after construction until
 * assigned.
 */
using Utilities.SQL;
using NorviVik.SQL.DataClasses;
using NorviVik.SQL.DataClasses.Interfaces;
using Utilities.SQL.Statements.DataDefinition.Creation.Options;

namespace NorviVik.Mappings
{
  public class BaseMapping
  {

    #region Protected Attributes

    private MappingManager _manager;
    private string _databaseName;

    #endregion Protected Attributes

    
    #region Internal Properties

    internal MappingManager MappingManager { get { return _manager; } set { _manager = value; } }
    internal string DatabaseName { get { return _databaseName; } set { _databaseName = value; } }
    #endregion Internal Properties

    #region Constructor/Destructor for BaseMapping

    public BaseMapping()
    {
    }

    #endregion Constructor/Destructor for BaseMapping
  }
}
