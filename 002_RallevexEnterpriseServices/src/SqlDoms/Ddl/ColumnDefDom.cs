/*
 * Writes one column definition for CREATE TABLE: the quoted physical name, then the provider's
 * type. When constraints are supported, these are followed by NOT NULL, a DEFAULT and the
 * provider's identity clause, all joined by spaces.
 */
using System;
using System.Linq;
using Rallevex.Utils;
using Rallevex.Utils.Data;
using Rallevex.EnterpriseServices.DataDictionary;

namespace Rallevex.EnterpriseServices.SqlDoms.Ddl
{
  public class ColumnDefDom : ISqlDom
  {
    private readonly ColumnDef mColumn;

    public ColumnDefDom(string name, Type type) : this(new ColumnDef(name, MetaType.CreateDefault(type))) { }

    public ColumnDefDom(ColumnDef column)
    {
      this.mColumn = column;
    }

    public ColumnDef Column
    {
      get { return mColumn; }
    }

    #region ISqlDom 成员

    public BuildStates Build(BuildContext context)
    {
      // Identity columns are allowed only when the context reports SupportIdentity.
      PCheck.Assert(
        Column.IsIdentity == false || 
        (Column.IsIdentity && ((context.SqlFeatures & SqlFeatures.SupportIdentity) != 0)), 
        "数据?{0}'�不支持Identity，不能给字段'{1}'使用Identity", context.Provider.DbProvider, Column);

      context.AppendDBObject(Column.PhyName);
      context.Append(" ");



      // On Sqlite an identity column is written as 'integer primary key' and nothing else,
      // skipping the type, null and default parts.
      if (context.Provider.DbProvider == DbProviderType.Sqlite && Column.IsIdentity)
      {
        context.Append("integer primary key");
        return BuildStates.None;
      }

      SqlDomCollection<ISqlDom> dom = new SqlDomCollection<ISqlDom>(" ");
      dom.Add(context.Provider.CreateDBTypeDom(Column.Meta));

      if ((context.SqlFeatures & SqlFeatures.SupportConstraint) != 0)
      {

        if (!Column.AllowNull)
        {
          dom.Add(new SnippetSqlDom("NOT NULL"));
        }


        // DisableConstraint suppresses only the DEFAULT clause; NOT NULL and the identity clause
        // are still written.
        if (!DisableConstraint && Column.DefaultValue != null)
        {
          dom.Add(new DefaultColumnConstraint(SqlExpression.ConstValue(Column.DefaultValue)));
        }

        if (Column.IsIdentity)
        {
          dom.Add(context.Provider.IdentityDDLDom);
        }

      }

      dom.Build(context);
      return BuildStates.None;
    }

    #endregion

    public bool DisableConstraint { get; set; }
  }
}
