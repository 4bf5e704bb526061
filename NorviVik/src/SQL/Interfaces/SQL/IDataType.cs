namespace NorviVik.SQL.Interfaces.SQL
{
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Text;
  using Attribute = NorviVik.Attribute;

  using NorviVik.SQL.SQLServer.Statements.Constraints;
  
  internal class IDataType
  {
    #region Fields
    private string name;

    private string type;

    private SqlDbType dataType;

    private bool isPrimaryKey;

    private Attribute attribute;
    #endregion

    #region Constructors
    /// <summary>
    /// Initializes a new instance of the IDataType class.
    /// </summary>
    public IDataType()
    { }

    /// <summary>
    /// Initializes a new instance of the IDataType class.
    /// </summary>
    public IDataType(Attribute Attribute)
    {
      // Attribute must not be null. Type and DataType are left unset here.
      this.Attribute = Attribute;
      this.Name = Attribute.Name;
      this.IsPrimaryKey = false;

      // ID attributes are marked in both the flag and the constraint list, since the parameter and
      // WHERE methods test the list while the first check in CreateStoredProcedureParameter tests
      // the flag.
      if (Attribute.AttributeType == AttributeType.ID)
      {
        this.Constraints.Add(new PrimaryKey());
        this.IsPrimaryKey = true;
      }
    }
    #endregion

    #region Properties
    /// <summary>
    /// Gets or sets The column name.
    /// </summary>
    public string Name
    {
      get
      {
        return this.name;
      }
      set
      {
        this.name = value;
      }
    }

    /// <summary>
    /// Gets or sets The type of the associated column: ie: Int, DateTime, Time etc..
    /// </summary>
    public string Type
    {
      get
      {
        return this.type;
      }
      set
      {
        this.type = value;
      }
    }

    /// <summary>
    /// Gets or sets The data type.
    /// </summary>
    public SqlDbType DataType
    {
      get
      {
        return this.dataType;
      }
      set
      {
        this.dataType = value;
      }
    }

    /// <summary>
    /// Gets or sets a value indicating whether Is Primary key.
    /// </summary>
    public bool IsPrimaryKey
    {
      get
      {
        return this.isPrimaryKey;
      }
      set
      {
        this.isPrimaryKey = value;
      }
    }

    /// <summary>
    /// Gets or sets The database attribute.
    /// </summary>
    public Attribute Attribute
    {
      get
      {
        return this.attribute;
      }
      set
      {
        this.attribute = value;
      }
    }

    /// <summary>
    /// The constraints.
    /// </summary>
    public List<IConstraint> Constraints = new List<IConstraint>();
    #endregion

    #region Actions
    /// <summary>
    /// Creates a string version of each column and its type.
    /// </summary>
    /// <returns>A string object</returns>
    public virtual string CreateTableCommand()
    {
      StringBuilder builder = new StringBuilder(this.Name + " " + this.Type);
              
      // Constraint text is appended in list order with no separator, so each constraint's string
      // supplies its own spacing.
      foreach (IConstraint constraint in this.Constraints)
      {
        builder.Append(constraint.ToString());
      }
      
      return builder.ToString();
    }
    
    /// <summary>
    /// Creates the INSERT command content for this column.
    /// </summary>
    /// <returns>An empty string.</returns>
    public virtual string CreateInsertCommand()
    {
      return "";
    }

    /// <summary>
    /// Creates a single parameter for the associated stored procedure.
    /// </summary>
    /// <param name="IncludePrimaryKey">Identifies whether to include the primary key in the stored procedure.</param>
    /// <param name="IncludeNonPrimaryKey">Identifies whether to include the non primary key columns in the stored procedure.</param>
    /// <returns>A string containing the properly formatted stored procedure parameter.</returns>
    public virtual string CreateStoredProcedureParameter(bool IncludePrimaryKey, bool IncludeNonPrimaryKey)
    {
      // Non-key columns are dropped when IncludeNonPrimaryKey is false; key columns always pass
      // this check and are filtered by IncludePrimaryKey in the loop below.
      if (!IncludeNonPrimaryKey && !this.IsPrimaryKey)
      {
        return "";
      }

      StringBuilder builder = new StringBuilder("@" + this.Name + " " + this.Type);

      // Only Size constraints are written into the parameter. Meeting a PrimaryKey constraint
      // while IncludePrimaryKey is false discards the whole parameter, even text already appended.
      // E.g. Name "Id", Type "int" with a primary key gives "@Id int" when included and "" when
      // not.
      foreach (IConstraint constraint in this.Constraints)
      {
        if (constraint is Size)
          builder.Append(constraint.ToString());

        else if (!IncludePrimaryKey && constraint is PrimaryKey)
          return "";
      }

      return builder.ToString();
    }

    /// <summary>
    /// Creates the SELECT command content for this column.
    /// </summary>
    /// <returns>An empty string.</returns>
    public virtual string CreateSelectCommand()
    {
      return "";
    }

    /// <summary>
    /// Creates the UPDATE command content for this column.
    /// </summary>
    /// <returns>An empty string.</returns>
    public virtual string CreateUpdateCommand()
    {
      return "";
    }

    /// <summary>
    /// Creates the content for each WHERE clause parameter for the associated TypeCollection
    /// </summary>
    /// <returns>A string containing the WHERE clause condition for a primary key column, otherwise an empty string.</returns>
    public virtual string CreateStoredProcedureWhereClause()
    {
      StringBuilder builder = new StringBuilder("");

      foreach (IConstraint constraint in this.Constraints)
      {
        if (constraint is PrimaryKey)
        {
          // E.g. Name "Id" gives "Id=@Id". The break keeps a single condition even if several
          // PrimaryKey constraints are listed; columns without one yield "".
          builder.Append(this.Name + "=" + "@" + this.Name);
          break;
        }
      }

      return builder.ToString();
    }

    /// <summary>
    /// Creates the DELETE command content for this column.
    /// </summary>
    /// <returns>An empty string.</returns>
    public virtual string CreateDeleteCommand()
    {
      return "";
    }
    #endregion
  }
}
