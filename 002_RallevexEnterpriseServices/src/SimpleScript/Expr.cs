/*
 * Builds the nodes of a parsed script expression through one static factory method per node kind,
 * so parsers do not construct node classes themselves. It also sets the binding strengths: each
 * binary node passes one of the PRIORTY constants to its base class, and the Priorties table gives
 * a strength for each operator symbol. Lower numbers bind tighter, and ExprParser uses that order
 * when it decides whether an index applies to a whole binary expression or only to its right
 * operand.
 */
using Rallevex.EnterpriseServices.SimpleScript.Expressions;
using Rallevex.EnterpriseServices.SimpleScript.Statements;
using Rallevex.Utils.Collections;
using System.Collections.Generic;
using Rallevex.Utils;

namespace Rallevex.EnterpriseServices.SimpleScript
{
	internal static class Expr
	{
        //
        //  PRIORY_INVALID is ued just as a placehoader and never be really used by an expr node.
        //
		public const int PRIORTY_INVALID = -1;
		/// <summary>
		/// Smaller numbers bind tighter: HIGHEST for parentheses and dot, HIGH for multiply and
		/// divide, NORMAL for plus, LOW for comparisons, then AND and OR.
		/// </summary>
		public const int PRIORTY_HIGHEST = 0;
		/// <summary>
		/// Each binary node class passes one of these values to its base. ExprParser compares a
		/// node's Priority against PRIORTY_HIGHEST to tell a looser binary expression from the
		/// tightest kind.
		/// </summary>
		public const int PRIORTY_HIGH = 1;
		public const int PRIORTY_NORMAL = 2;
		public const int PRIORTY_LOW = 3;
		public const int PRIORTY_AND = 4;
		public const int PRIORTY_OR = 5;
		public const int PRIORTY_LOWEAST = 6;

        /// <summary>
        ///     Use this for terminal symbol. It's top priority.
        /// </summary>
		public static IExpression ValueRef(object val)
		{
			return new ValueRef(val);
		}
		
		/// <summary>
		/// Makes a variable reference without the global flag; the two-argument overload marks a
		/// global.
		/// </summary>
		public static IExpression VarRef(string varName)
		{
		    return VarRef(varName, false);
		}
		
		public static IExpression VarRef(string varName, bool global)
		{
			return new VarRef(varName, global);
		}
		
		public static IExpression Plus(IExpression left, IExpression right)
		{
			return new PlusExpr(left, right);
		}
		
		public static IExpression Sub(IExpression left, IExpression right)
		{
			return new SubExpr(left, right);
		}
		
		public static IExpression Mul(IExpression left, IExpression right)
		{
			return new MulExpr(left, right);
		}
		
		public static IExpression Div(IExpression left, IExpression right)
		{
			return new DivExpr(left, right);
		}
        
        public static IExpression Neg(IExpression expr)
        {
            return new Negative(expr);
        }
        
        public static IExpression Group(IExpression expr)
        {
            return new GroupExpr(expr);
        }

        public static IExpression And(IExpression left, IExpression right)
        {
            return new AndExpr(left, right);
        }

        public static IExpression Or(IExpression left, IExpression right)
        {
            return new OrExpr(left, right);
        }

        public static IExpression Not(IExpression expr)
        {
            return new NotExpr(expr);
        }

        public static IExpression Equal(IExpression left, IExpression right)
        {
            return new EqualExpr(left, right);
        }

        public static IExpression InEqual(IExpression left, IExpression right)
        {
            return new InEqualExpr(left, right);
        }
        
		public static IExpression GreaterThan(IExpression left, IExpression right)
		{
			return new GreaterThanExpr(left, right);
		}
		
		public static IExpression GreaterOrEqual(IExpression left, IExpression right)
		{
			return new GreaterOrEqualExpr(left, right);
		}
		
		public static IExpression LessThan(IExpression left, IExpression right)
		{
			return new LessThanExpr(left, right);
		}
		
		public static IExpression LessOrEqual(IExpression left, IExpression right)
		{
			return new LessOrEqualExpr(left, right);
		}

		public static IExpression FunctionCall(string name, IExpression[] parameters)
		{
			// Calls without keyword arguments get the dictionary from
			// CollectionUtil.GetNullDictionary, so callers need not build one.
			return FunctionCall(name, parameters, CollectionUtil.GetNullDictionary<string, IExpression>());
		}
		
		public static IExpression FunctionCall(string name, IExpression[] parameters, IDictionary<string, IExpression> keywords)
		{
			return new FunctionCallExpr(name, parameters, keywords);
		}
		
		public static IExpression ListCreate(IExpression[] values)
		{
		    return new ListCreateExpr(values);
		}
		
		/// <summary>
		/// values is flat and alternates key and value, so the parser builds {a: 1, b: 2} as a, 1,
		/// b, 2.
		/// </summary>
		public static IExpression DictionaryCreate(IExpression[] values)
		{
		    return new DictionaryCreateExpr(values);
		}
		
		public static IExpression MethodCall(string methodName, IExpression[] args)
		{
		    // args holds the receiver first and then the call's own arguments, as the parser
		    // builds them for x.foo(1): x, 1.
		    return new MethodCallExpr(methodName, args);
		}
		
		public static IExpression PropertyRead(IExpression obj, string property)
		{
		    return new PropertyRead(obj, property);
		}
		
		public static IExpression PropertyWrite(IExpression obj, string property, IExpression value)
		{
		    return new PropertyWrite(obj, property, value);
		}
		
		/// <summary>
		/// Class-level members take a resolved PropertyDef or MethodDef instead of a receiver
		/// expression, because they belong to a script type rather than to a computed value.
		/// </summary>
		public static IExpression ClassPropertyWrite(PropertyDef prop, IExpression value)
		{
		    return new Expressions.ClassPropertyWrite(prop, value);
		}
		
		public static IExpression ClassMethodCall(MethodDef method, IExpression[] args)
		{
		    return new ClassMethodCall(method, args);
		}
		
		public static IExpression ClassPropertyRead(PropertyDef property)
		{
		    return new ClassPropertyRead(property);
		}
		
		/// <summary>
		/// ctor is a constructor already chosen by argument count, as ExprParser chooses it before
		/// calling this.
		/// </summary>
		public static IExpression CreateObject(MethodDef ctor, IExpression[] args)
		{
		    return new CreateObjectExpr(ctor, args);
		}
		
		/// <summary>
		/// Index reads and writes take the indexed object and the index as separate expressions, as
		/// in a[i].
		/// </summary>
		public static IExpression IndexPropertyRead(IExpression obj, IExpression index)
		{
		    return new IndexPropertyRead(obj, index);
		}

		public static IExpression IndexPropertyWrite(IExpression obj, IExpression index, IExpression value)
		{
		    return new IndexPropertyWrite(obj, index, value);
		}
		
		/// <summary>
		/// Holds operator strengths by symbol position, as labelled in the trailing comments.
		/// PRIORTY_INVALID marks delimiters such as closing parentheses, brackets and the opening
		/// curly brace, which never become an operator node. Comma and colon get the loosest
		/// strength, and parentheses and dot get the tightest.
		/// </summary>
		public readonly static int[] Priorties = new int[]
		    {
		             PRIORTY_INVALID        // xsdk_opt_const_null
		            , PRIORTY_NORMAL        // xsdk_opt_equ
		            , PRIORTY_HIGH          // xsdk_opt_division
		            , PRIORTY_HIGH          // xsdk_opt_multiply
                    , PRIORTY_NORMAL        // xsdk_opt_nealy_equ 
		            , PRIORTY_HIGHEST       // xsdk_opt_paren_open
		            , PRIORTY_INVALID       // xsdk_opt_paren_close
		            , PRIORTY_INVALID       // xsdk_opt_bracket_open
		            , PRIORTY_INVALID       // xsdk_opt_bracket_close
		            , PRIORTY_INVALID       // xsdk_opt_curly_open
		            , PRIORTY_LOW           // xsdk_opt_cond_and
		            , PRIORTY_LOW           // xsdk_opt_cond_great
                    , PRIORTY_LOW           // xsdk_opt_cond_great_equ
                    , PRIORTY_LOW           // xsdk_opt_cond_less
                    , PRIORTY_LOW           // xsdk_opt_cond_less_equ
                    , PRIORTY_LOW           // xsdk_opt_cond_not
		            , PRIORTY_LOWEAST       // xsdk_Opt_Comma
		            , PRIORTY_LOWEAST       // xsdk_Opt_Colon
		            , PRIORTY_HIGHEST       // xsdk_opt_dot
		    };
	}
}
