/*
 * Compiles DQL text into a statement tree. Parse looks the text up in a shared 200-entry LruCache
 * whose loader tokenizes the text and runs StatParser. DqlContext carries the named parameters
 * used when the tree is built, and DqlSyntaxException reports a parse error together with its
 * Location.
 */
using System;
using System.Collections.Generic;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DomainObjects2.Dql
{
	public static class DqlCompiler
	{
		public static IStatement Parse(String dql)
		{
			return mCache[dql];
		}

		private static readonly LruCache<String, IStatement> mCache = new LruCache<String, IStatement>(200, doParse);

		private static IStatement doParse(String dql)
		{
			ListBuffer<Token> tokens = new Tokenizer(dql).Parse();
			SelectStatement ret = new StatParser(tokens).Parse();
			// StatParser stops after one statement, so any token left other than Eof means more
			// text follows; it is rejected at that token's location as an unsupported second
			// statement.
			if (tokens.Current.Type != TokenType.Eof)
			{
				throw new DqlSyntaxException("Dql还不支持多条语句。", tokens.Current.Location);
			}
			return ret;
		}
	}

	public sealed class DqlContext
	{
		public DqlContext()
			: this(new LazyDictionary<String, Object, Dictionary<String, Object>>())
		{ }

		public DqlContext(IDictionary<String, Object> parameters)
		{
			mParameters = parameters;
		}


		private readonly IDictionary<String, Object> mParameters;

		public IDictionary<String, Object> Parameters
		{
			get
			{
				return mParameters;
			}
		}
	}

	public sealed class DqlSyntaxException : RallevexLibException
	{
		public DqlSyntaxException(String msg, Location location)
			: base(msg + location)
		{
			this.mLocation = location;
		}

		private readonly Location mLocation;

		public Location Location
		{
			get
			{
				return mLocation;
			}
		}
	}

}
