// Stand-in for SQL Server: a TDS server over SQLite (see Program.cs).
using System;
using System.Collections.Generic;

namespace SqlServerStandIn
{
    /// <summary>
    /// ALTER TABLE forms SQLite lacks (alter column, add/drop a default constraint), done by editing the stored
    /// CREATE TABLE text: SQLite keeps no types, so only the declared text changes.
    /// </summary>
    internal static class TableEditor
    {
        private static readonly string[] mConstraintWords = { "constraint", "default", "primary", "unique", "check", "references", "collate", "not", "null" };

        /// <summary>alter column [c] type null|not null: the new type and nullability, the old constraints.</summary>
        public static string AlterColumn(string tableSql, List<Token> newDef)
        {
            return Edit(tableSql, newDef[0].Name, def =>
            {
                if (def.Count > 1 && def[1].Text == "INTEGER")
                    return false;
                List<Token> kept = new List<Token>();
                int i = 1;
                while (i < def.Count && !IsConstraintWord(def[i]))
                    i++;
                for (; i < def.Count; i++)
                {
                    if (def[i].Is("not") && i + 1 < def.Count && def[i + 1].Is("null"))
                        i++;
                    else if (!def[i].Is("null"))
                        kept.Add(def[i]);
                }
                def.Clear();
                def.AddRange(newDef);
                def.AddRange(kept);
                return true;
            });
        }

        /// <summary>add constraint DF default v for [c]</summary>
        public static string AddDefault(string tableSql, string name, List<Token> value, string column)
        {
            return Edit(tableSql, column, def =>
            {
                // Any default the column already has is replaced, whereas SQL Server refuses a
                // second DEFAULT constraint on a column.
                RemoveDefault(def, null);
                def.AddRange(Token.Parse("constraint [" + name + "] default ( " + Token.Join(value) + " )"));
                return true;
            });
        }

        /// <summary>drop constraint DF: null when no column has that default.</summary>
        public static string DropDefault(string tableSql, string name)
        {
            return Edit(tableSql, null, def => RemoveDefault(def, name));
        }

        private static bool IsConstraintWord(Token t)
        {
            return t.Kind == TokenKind.Word && Array.IndexOf(mConstraintWords, t.Text.ToLowerInvariant()) >= 0;
        }

        private static bool RemoveDefault(List<Token> def, string name)
        {
            for (int i = 1; i < def.Count; i++)
            {
                if (!def[i].Is("default"))
                    continue;
                int start = i >= 2 && def[i - 2].Is("constraint") ? i - 2 : i;
                // A default written without CONSTRAINT has no name here, so no DROP CONSTRAINT can
                // remove it, whereas SQL Server gives every default constraint a generated name
                // that can be dropped.
                if (name != null && (start == i || !string.Equals(def[i - 1].Name, name, StringComparison.OrdinalIgnoreCase)))
                    continue;
                int end = i + 1;
                if (def[end].Text == "(")
                    end = SqlRewriter.Close(def, end);
                else if (def[end].Text == "-" || def[end].Text == "+")
                    end++;
                else if (def[end].Kind == TokenKind.Word && end + 1 < def.Count && def[end + 1].Text == "(")
                    end = SqlRewriter.Close(def, end + 1);
                def.RemoveRange(start, end - start + 1);
                return true;
            }
            return false;
        }

        private static string Edit(string tableSql, string column, Func<List<Token>, bool> edit)
        {
            List<Token> t = Token.Parse(tableSql, true);
            int open = 3;
            int close = SqlRewriter.Close(t, open);
            List<List<Token>> defs = new List<List<Token>>();
            List<Token> cur = new List<Token>();
            int depth = 0;
            for (int i = open + 1; i < close; i++)
            {
                if (t[i].Text == "(") depth++;
                else if (t[i].Text == ")") depth--;
                else if (depth == 0 && t[i].Text == ",")
                {
                    defs.Add(cur);
                    cur = new List<Token>();
                    continue;
                }
                cur.Add(t[i]);
            }
            defs.Add(cur);
            bool changed = false;
            foreach (List<Token> def in defs)
            {
                if (column != null && !string.Equals(def[0].Name, column, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (edit(def))
                {
                    changed = true;
                    break;
                }
            }
            if (!changed)
                return null;
            List<string> parts = new List<string>();
            foreach (List<Token> def in defs)
                parts.Add(Token.Join(def));
            return "CREATE TABLE " + t[2].Text + " ( " + string.Join(" , ", parts) + " )";
        }
    }
}
