using System;
using System.Collections.Specialized;
using System.Text;

namespace Rallevex.Utils.Data{

    /// <summary>
    /// <see cref="ConnectionStringUtil"/>は
    /// 各種データベースの接続文字列を操作するためのユーティリティクラスです。
    /// </summary>
    public static class ConnectionStringUtil{

        /// <summary>
        /// 接続文字列を<see cref="NameValueCollection"/>に変換します。
        /// </summary>
        /// <param name="conString">
        /// 分割する接続文字列。
        /// </param>
        /// <returns>
        /// 分割した接続文字列を格納した<see cref="NameValueCollection"/>。
        /// </returns>
        public static NameValueCollection ParseConnectionString(string conString){
            NameValueCollection dic=new NameValueCollection();
            string[] items=conString.Split(';');
            foreach(string i in items){
                if(i.Trim().Length==0)continue;
                // Splitting on every '=' means a value that itself contains '=' yields more than
                // two parts and throws; a value quoted to hold ';' is split apart before this
                // point. Spaces around names and values are dropped, as in "a=1; b = 2".
                string[] nameAndValue=Array.ConvertAll(i.Split('='),x=>x.Trim());
                if(nameAndValue.Length!=2)
                    throw new FormatException(string.Format(
                        "连接字符串'{0}'中的项目'{1}'格式不正确",conString,i));
                // Keys are compared without regard to case, so "uid" and "UID" count as a
                // duplicate; an empty value is stored as "" and still counts.
                if(dic[nameAndValue[0]]!=null)
                    throw new FormatException(string.Format(
                        "连接字符串'{0}'中存在重复的项目'{1}'",conString,i));
                dic.Add(nameAndValue[0],nameAndValue[1]);
            }
            return dic;
        }

        /// <summary>
        /// 接続文字列に変換します。
        /// </summary>
        /// <param name="conSettings">
        /// 接続設定。
        /// </param>
        /// <returns>
        /// 接続文字列。
        /// </returns>
        public static string CreateConnectionString(NameValueCollection conSettings){
            StringBuilder str=new StringBuilder();
            // Keys come out in insertion order, each followed by ';', so the result always ends
            // with ';' and an empty collection gives an empty string.
            foreach(string i in conSettings){
                str.Append(i);
                str.Append('=');
                str.Append(conSettings[i]);
                str.Append(';');
            }
            return str.ToString();
        }

        /// <summary>
        /// SqlClient用の接続文字列をOleDbように変換します。
        /// </summary>
        /// <param name="sqlClientConnectionString">
        /// SqlClient用の接続文字列。
        /// </param>
        /// <returns>
        /// OleDb用の接続文字列。
        /// </returns>
        public static string SqlClientToOleDb(string sqlClientConnectionString){
            return CreateConnectionString(
                SqlClientToOleDb(ParseConnectionString(sqlClientConnectionString)));
        }

        private static NameValueCollection SqlClientToOleDb(NameValueCollection sqlClientConSettings){
            NameValueCollection oleDbConSettings=new NameValueCollection();
            // Provider and Persist Security Info are added first, so they lead the output string
            // whatever the source holds.
            oleDbConSettings.Add("Provider","SQLOLEDB.1");
            oleDbConSettings.Add("Persist Security Info","true");
            TestAndSet(oleDbConSettings,sqlClientConSettings,"UID","UID","User ID");
            // The first listed name present wins, e.g. a source with both PWD and Password gives
            // PWD's value.
            TestAndSet(oleDbConSettings,sqlClientConSettings,"PWD","PWD","Password");
            TestAndSet(oleDbConSettings,sqlClientConSettings,
                "Integrated Security","Trusted_Connection","Integrated Security");
            // "true", "SSPI" or "yes" in any case becomes SSPI; any other value drops the key.
            if(oleDbConSettings["Integrated Security"]!=null
                && Array.IndexOf(new string[]{"true","sspi","yes"},
                    oleDbConSettings["Integrated Security"].ToLowerInvariant())!=-1){
                oleDbConSettings["Integrated Security"]="SSPI";
            }else{
                oleDbConSettings.Remove("Integrated Security");
            }
            TestAndSet(oleDbConSettings,sqlClientConSettings,
                "Initial Catalog","Initial Catalog","Database");
            TestAndSet(oleDbConSettings,sqlClientConSettings,
                "Data Source","Data Source","Server","Address","Addr","Network Address");
            // Workstation ID is copied only under its own name; keys not named in this method are
            // dropped.
            if(sqlClientConSettings["Workstation ID"]!=null)
                oleDbConSettings["Workstation ID"]=sqlClientConSettings["Workstation ID"];
            return oleDbConSettings;
        }

        private static void TestAndSet(
            NameValueCollection setCol,NameValueCollection testCol,
            string destName,params string[] names){
            // A source key that is present with an empty value still matches and stops the search.
            foreach(string i in names){
                if(testCol[i]!=null){
                    setCol[destName]=testCol[i];
                    break;
                }
            }
        }
    }
}
