/*
 * Holds the mapping settings for one attribute as plain fields. Each property reads or writes its
 * field with no checks, so any value, including null or a negative length, is stored and returned
 * as given.
 */
using System;

using NorviVik.SQL.DataClasses.Interfaces;
using NorviVik.SQL.DataClasses;
using NorviVik.Exceptions;

namespace NorviVik.Mappings
{
  public class Attribute
  {
    #region Protected Attributes

    private string _name;
    private Type _type;

    /// <summary>
    /// No constructor sets these fields. Until assigned, the references stay null, both flags false
    /// and the length 0.
    /// </summary>
    private AttributeType _mappingType;
    private string _mappedTable;
    private string _derivedFieldName;
    private bool _cascade;
    private int _length;
    private bool _autoIncrement; 

    /// <summary>
    /// The table is kept as an object here and as a name string elsewhere; nothing keeps the two
    /// consistent.
    /// </summary>
    private IEntity _associatedTable;

    #endregion Protected Attributes

    #region Public Properties

    public string Name { get { return _name; } set { _name = value; } }
    public Type Type { get { return _type; } set { _type = value; } }
    public AttributeType MappingType { get { return _mappingType; } set { _mappingType = value; } }
    public string MappedTable { get { return _mappedTable; } set { _mappedTable = value; } }
    public string DerivedFieldName { get { return _derivedFieldName; } set { _derivedFieldName = value; } }
    public bool Cascade { get { return _cascade; } set { _cascade = value; } }
    public int Length { get { return _length; } set { _length = value; } }
    public bool AutoIncrement { get { return _autoIncrement; } set { _autoIncrement = value; } }
    public IEntity AssociatedTable { get { return _associatedTable; } set { _associatedTable = value; } }
    #endregion Public Properties
  }
}
