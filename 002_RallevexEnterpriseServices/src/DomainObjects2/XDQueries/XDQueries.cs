/*
 * Turns XDQuery XML into DQuery DOM objects and turns embedded DQL expression text into expression
 * trees. Every XML parser shares one forward-only XmlReader and one parameter dictionary through
 * ParseContext, and each one reads its own element and moves the reader onward, so the order of
 * calls must follow the element order. A Dql column's text goes first through TokenParserMachine.
 * That machine switches between per-token states and builds a Token queue that ends in an End
 * token, replacing $name$ parameters with their values as it goes. DqlParser then consumes that
 * queue by running a stack of DqlState objects, which leave partial tokens and expressions on a
 * shared analyze stack until one expression remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rallevex.EnterpriseServices.DomainObjects2.DQuery;
using Rallevex.EnterpriseServices.SqlDoms;
using Rallevex.Utils;
using Rallevex.Utils.Collections;

namespace Rallevex.EnterpriseServices.DomainObjects2.XDQueries
{
    /// <summary>
    /// Parses the argument list of a function call once the function's identifier token is already
    /// on the analyze stack.
    /// </summary>
    sealed class DqlFunctionState : DqlExpressionState
    {
        public override void Process(DqlParser parser)
        {
            Token token = parser.TokenQueue.Dequeue();
            // The '(' token is pushed as a boundary marker, so OnPopup knows where this call's
            // arguments stop on the shared analyze stack.
            PCheck.Assert(token.Type == TokenType.LeftParenthesis);

            parser.AnalyzeStack.Push(token);
            // The arguments are handled by the Comma state pushed above this one; when that state
            // pops, PopState calls OnPopup on this state.
            parser.PushState(DqlState.Comma);
        }

        public override void OnPopup(DqlParser parser)
        {
            // If any argument is null on the analyze stack, the whole call becomes null instead of
            // a function expression.
            bool isEmptyParam = false;
            List<IDQExpression> parameters = new List<IDQExpression>();

            while (true)
            {
                // Arguments come off the stack last-first, and the loop ends at the '(' marker;
                // any other kind of object fails the cast or the assertion.
                object paramOrParen = parser.AnalyzeStack.Pop();

                if (paramOrParen == null) { isEmptyParam = true; continue; }

                IDQExpression expression = paramOrParen as IDQExpression;
                if (expression != null) { parameters.Add(expression); continue; }
                
                PCheck.Assert(((Token)paramOrParen).Type == TokenType.LeftParenthesis);
                break;
            }

            // Restores source order: for f(a, b) the pops give [b, a], and reversing gives [a, b].
            parameters.Reverse();

            // The identifier sits just below '(', because DqlIdentifierState pushed it before
            // switching to this state.
            Token funcIdentifier = parser.AnalyzeStack.Pop<Token>();
            PCheck.Assert(funcIdentifier.Type == TokenType.Identifier);

            if (isEmptyParam)
                parser.AnalyzeStack.Push(null);
            else
                parser.AnalyzeStack.Push(CreateFunction((string)funcIdentifier.Value, parameters));

            // Removing this state hands control back to the enclosing state, with the call's
            // result now on top of the analyze stack.
            parser.PopState();
        }

        /// <summary>
        /// Only the names listed are known; any other name throws. Extra arguments are ignored;
        /// Count() counts rows and Count(x) the non-null values of x.
        /// </summary>
        private static IDQExpression CreateFunction(string name, IList<IDQExpression> parameters)
        {
            // Indexing past the end of the list throws ArgumentOutOfRangeException, and the
            // handler below turns that into a "not enough arguments" error. For example, Sum()
            // fails this way, while Count() does not, because Count checks the count first.
            try {
                switch (name)
                {
                    case "NullIfZero":
                        return DQExpression.NullIfZero(parameters[0]);
                    case "DateDiff":
                        // DateDiff always uses the "day" unit; DQL has no way to pick another
                        // unit.
                        return DQExpression.DateDiff(parameters[0], parameters[1], "day");
                    case "Count":
                        return parameters.Count == 0 ? DQExpression.Count() : DQExpression.Count(parameters[0]);
                    case "Sum":
                        return DQExpression.Sum(parameters[0]);
                    case "Min":
                        return DQExpression.Min(parameters[0]);
                    case "Max":
                        return DQExpression.Max(parameters[0]);
                    case "Avg":
                        return DQExpression.Avg(parameters[0]);
                    case "IfNull":
                        return DQExpression.IfNull(parameters[0], parameters[1]);
                    case "DateToChar":
                        // The first argument must be a DQValueRefExpression holding a string that
                        // exactly names a DateFormat member, and the second argument is the value
                        // to format.
                        return DQExpression.DateToChar((DateFormat)Enum.Parse(typeof(DateFormat), (string)((DQValueRefExpression)parameters[0]).Value), parameters[1]);
                    default:
                        throw new RallevexLibException("不认识的函数: " + name);
                }
            }
            catch (ArgumentOutOfRangeException) {
                throw new RallevexLibException("函数" + name + "的参数不够");
            }
        }
    }

    /// <summary>
    /// Looks one token ahead to decide whether an identifier is a function call or a field
    /// reference.
    /// </summary>
    sealed class DqlIdentifierState : DqlExpressionState
    {
        public override void Process(DqlParser parser)
        {
            Token token = parser.TokenQueue.Dequeue();
            PCheck.Assert(token.Type == TokenType.Identifier);

            // The tokenizer always ends the queue with an End token, so there is a token to peek
            // at after any identifier.
            TokenType nextType = parser.TokenQueue.Peek().Type;
            if (nextType == TokenType.LeftParenthesis)
            {
                parser.AnalyzeStack.Push(token);
                // SwitchState replaces this state without calling OnPopup, so the Function state's
                // Process runs next on the '(' token.
                parser.SwitchState(DqlState.Function);
                return;
            }
            else
            {
                // A plain identifier becomes a field reference named by the token text.
                parser.AnalyzeStack.Push(DQExpression.Field((string)token.Value));
                AfterState(parser);
                return;
            }
        }
    }

    /// <summary>
    /// Holds a state stack and an analyze stack. Each state's Process uses up tokens and pushes,
    /// pops or switches states, until the first state has been popped.
    /// </summary>
    sealed class DqlParser
    {
        public DqlParser(string dql)
            : this(dql, CollectionUtil.GetNullDictionary<string, object>())
        {
        }

        public readonly DqlAnalyzeStack AnalyzeStack = new DqlAnalyzeStack();
        private readonly Stack<DqlState> mStateStack = new Stack<DqlState>();
        public readonly Queue<Token> TokenQueue;

        public DqlParser(string dql, IDictionary<string, object> parameters)
        {
            // Tokenizing happens eagerly, so lexical errors and parameter substitution both take
            // place when the parser is constructed.
            TokenQueue = TokenParser.Parse(dql, parameters);
            // Parsing starts in the Expression state. When this state is finally popped, the stack
            // is empty and ParseExpression's loop ends.
            mStateStack.Push(DqlState.Expression);
        }

        public IDQExpression ParseExpression()
        {
            while (mStateStack.Count != 0)
            {
                // Only the top state runs, and it changes the stack itself, so the loop relies on
                // every Process call making progress.
                mStateStack.Peek().Process(this);
            }

            
            // A valid expression leaves exactly one item behind; more or fewer means some operands
            // or operators were not reduced.
            if (AnalyzeStack.Count != 1)
                throw new RallevexLibException("Dql表达式语法错误(0)");
            
            // Any tokens left over must be just the single End token; anything else is input that
            // was never parsed.
            if (TokenQueue.Count != 0)
                if (TokenQueue.Count != 1 || TokenQueue.Peek().Type != TokenType.End)
                    throw new RallevexLibException("Dql表达式语法错误(1)");

            return AnalyzeStack.Pop<IDQExpression>();
        }

        public void PushState(DqlState state)
        {
            mStateStack.Push(state);
        }

        /// <summary>
        /// After a pop, the new top state's OnPopup lets it collect the finished child's result.
        /// Popping the last state triggers no callback.
        /// </summary>
        public void PopState()
        {
            mStateStack.Pop();
            if (mStateStack.Count > 0)
                mStateStack.Peek().OnPopup(this);
        }

        /// <summary>
        /// Replaces the top state in place, without calling OnPopup on the state beneath it.
        /// </summary>
        public void SwitchState(DqlState state)
        {
            mStateStack.Pop();
            mStateStack.Push(state);
        }
    }

    static class DQOrderByParser
    {
        internal static DQOrderBy Parse(ParseContext context)
        {
            XmlReader reader = context.Reader;

            DQOrderBy orderBy = new DQOrderBy();

            // Enters an OrderBy element in the XDQuery schema namespace; each child is parsed as
            // one OrderExpression until the closing tag.
            reader.ReadXDQueryStartElement("OrderBy");
            while (reader.NodeType != XmlNodeType.EndElement)
                orderBy.Expressions.Add(ParseOrderByExpression(context));

            // On the end element, Skip reads past </OrderBy>.
            reader.Skip();
            return orderBy;
        }

        private static IDQOrderByExpression ParseOrderByExpression(ParseContext context)
        {
            XmlReader reader = context.Reader;
            PCheck.Assert(reader.LocalName == "OrderExpression");
            // ParseDesc also moves the reader from the OrderExpression start tag to its content,
            // which the expression parser then reads.
            bool desc = ParseDesc(reader);
            IDQExpression expr = DQExpressionParser.Parse(context);
            reader.Skip();
            return new DQOrderByExpressionImpl(expr, desc);
        }


        /// <summary>
        /// Only the first attribute is examined, and it must be "desc". It is read as an XML Schema
        /// boolean, so "true", "false", "1" and "0" are accepted. With no attribute, the order is
        /// ascending.
        /// </summary>
        private static bool ParseDesc(XmlReader reader)
        {
            bool desc = false;

            bool hasDesc = reader.MoveToFirstAttribute();
            if (hasDesc)
            {
                PCheck.Assert(reader.LocalName == "desc");
                desc = reader.ReadContentAsBoolean();
            }

            // Read moves from the attribute, or from the element itself, to the next node after
            // the start tag.
            reader.Read();
            return desc;
        }
    }

    static class DQSelectColumnParser
    {
        public static IDQSelectColumn Parse(ParseContext context)
        {
            XmlReader reader = context.Reader;

            PCheck.Assert(reader.NodeType == XmlNodeType.Element);

            IDQSelectColumn retCol;

            // An element removed by ifdef/ifndef yields null, and ParseSelectColumns leaves null
            // results out.
            if (Helper.FilterIfdefs(context))
                retCol = null;
            else
                switch (reader.LocalName)
                {
                    case "Field": retCol = ParseField(context); break;
                    case "Count": retCol = ParseCount(context); break;
                    case "Sum": retCol = ParseSum(context); break;
                    case "Avg": retCol = ParseAvg(context); break;
                    case "Max": retCol = ParseMax(context); break;
                    case "Min": retCol = ParseMin(context); break;
                    case "SumUp": retCol = ParseSumUp(context); break;
                    case "Dql": retCol = ParseDql(context); break;

                    default:
                        // The message includes the element's outer XML. The throw after it keeps
                        // the compiler's definite-assignment rule satisfied.
                        PCheck.Fail("不认识的DQSelectColumn标记，相关Xml: " + reader.ReadOuterXml());
                        throw new ApplicationException("Internal error: dbf684f2-387c-4c3b-b018-83869da18d8a");
                }

            return retCol;
        }

        /// <summary>
        /// Fails through PCheck when the attribute is missing; an empty value is accepted.
        /// </summary>
        private static string GetAttributeRequired(XmlReader reader, string attrName)
        {
            string attrVal = reader.GetAttribute(attrName);
            PCheck.IsNotNull(attrVal, "缺少'" + attrName + "'属性，XDQuery.xsd不正确?");
            return attrVal;
        }
        private static IDQSelectColumn ParseDql(ParseContext context)
        {
            // Reads the element's text and moves past it. Parameters in the text are substituted
            // from the same dictionary the XML uses for ifdef.
            string dqlText = context.Reader.ReadElementContentAsString();
            DqlParser parser = new DqlParser(dqlText, context.Parameters);
            IDQExpression dqlOutput = parser.ParseExpression();
            return new DQSelectColumnImpl(dqlOutput, "dql", null);
        }
        /// <summary>
        /// Here "field" is required, while "alias" and "prompt" are optional; Skip moves past the
        /// element.
        /// </summary>
        private static IDQSelectColumn ParseSumUp(ParseContext context)
        {
            XmlReader reader = context.Reader;

            string aggrField = GetAttributeRequired(reader, "field");
            JoinAlias alias = ParseAlias(reader);
            string prompt = reader.GetAttribute("prompt");
            reader.Skip();
            return DQSelectColumn.SumUp(alias, aggrField, prompt);
        }
        private static IDQSelectColumn ParseCount(ParseContext context)
        {
            // A Count column takes only an optional prompt and counts rows, not a field.
            string prompt = context.Reader.GetAttribute("prompt");
            context.Reader.Skip();
            return DQSelectColumn.Count(prompt);
        }
        private static IDQSelectColumn ParseSum(ParseContext context)
        {
            JoinAlias alias;
            string field, prompt;
            doParseAggFunc(context.Reader, out alias, out field, out prompt);
            return DQSelectColumn.Sum(alias, field, prompt);
        }
        private static IDQSelectColumn ParseMin(ParseContext context)
        {
            JoinAlias alias;
            string field, prompt;
            doParseAggFunc(context.Reader, out alias, out field, out prompt);
            return DQSelectColumn.Min(alias, field, prompt);
        }
        private static IDQSelectColumn ParseAvg(ParseContext context)
        {
            JoinAlias alias;
            string field, prompt;
            doParseAggFunc(context.Reader, out alias, out field, out prompt);
            return DQSelectColumn.Avg(alias, field, prompt);
        }
        private static IDQSelectColumn ParseMax(ParseContext context)
        {
            JoinAlias alias;
            string field, prompt;
            doParseAggFunc(context.Reader, out alias, out field, out prompt);
            return DQSelectColumn.Max(alias, field, prompt);
        }
        /// <summary>
        /// A missing alias gives JoinAlias.Empty; an alias present but empty still creates a
        /// JoinAlias from the empty string.
        /// </summary>
        private static JoinAlias ParseAlias(XmlReader reader)
        {
            string alias = reader.GetAttribute("alias");
            if (alias == null)
                return JoinAlias.Empty;

            return new JoinAlias(alias);
        }
        /// <summary>
        /// Shared by the Sum, Min, Avg and Max columns: "field" is required, "alias" and "prompt"
        /// are optional, and the reader ends up past the element.
        /// </summary>
        private static void doParseAggFunc(XmlReader reader, out JoinAlias alias, out string field, out string prompt)
        {
            PCheck.Assert(reader.NodeType == XmlNodeType.Element);

            field = GetAttributeRequired(reader, "field");
            alias = ParseAlias(reader);
            prompt = reader.GetAttribute("prompt");
            reader.Skip();
        }
        private static IDQSelectColumn ParseField(ParseContext context)
        {
            XmlReader reader = context.Reader;

            PCheck.Assert(reader.LocalName == "Field");

            JoinAlias alias = ParseAlias(reader);

            string fieldName = GetAttributeRequired(reader, "name");

            string prompt = reader.GetAttribute("prompt");

            bool nameWithAlias = false;
            // A missing or empty value means false. Convert.ToBoolean accepts only "true"/"false"
            // in any letter case, so "1" throws, unlike the XML boolean parsing used for "desc".
            string nameWithAliasStr = reader.GetAttribute("nameWithAlias");
            if (!string.IsNullOrEmpty(nameWithAliasStr))
            {
                nameWithAlias = Convert.ToBoolean(nameWithAliasStr);
            }

            reader.Skip();

            return DQSelectColumn.Field(fieldName, alias, prompt, nameWithAlias);
        }
    }

    static class DQueryDomParser
    {
        /// <summary>
        /// Expects the reader on &lt;Select&gt;. The order is fixed: range attributes, then
        /// Columns, then From, then optional clauses in any order. A repeated clause overwrites the
        /// earlier one.
        /// </summary>
        public static DQueryDom Parse(ParseContext context)
        {
            XmlReader reader = context.Reader;

            PCheck.IsNotNullA(context, "context");
            PCheck.Assert("Select" == reader.LocalName);

            DQConditionedDom where = null;
            DQConditionedDom having =null;
            DQOrderBy orderBy = null;
            DQGroupBy groupBy = null;

            // Reads the Select element's attributes and moves on to its first child, so
            // ParseSelectColumns finds <Columns> next.
            SelectRange range = ParseRange(reader);

            CloneableCollection<IDQSelectColumn> columns = ParseSelectColumns(context);

            DQFromDom from = DQFromDomParser.Parse(context);

            DQUnionItem unionItem = null;

            // Stops on the Select end tag without consuming it; whoever called Parse moves past
            // it, as ParseUnion does with Skip.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                switch (reader.LocalName)
                {
                    case "Where": where = DQConditionedDomParser.Parse(context); break;
                    case "OrderBy": orderBy = DQOrderByParser.Parse(context); break;
                    case "GroupBy": groupBy = DQGroupByParser.Parse(context); break;
                    case "Union": unionItem = ParseUnion(context); break;
                    case "Having":having =DQConditionedDomParser.Parse(context);break;
                    // Any child other than the five known clause names stops parsing.
                    default: throw new ApplicationException("Internal error: 8344D704-CDB0-45A1-A8A1-E117AA753E17");
                }
            }

            DQueryDom ret = new DQueryDom(false, columns, from, where, orderBy, groupBy,having, unionItem, null){Range = range};
            return ret;
        }

        private static DQUnionItem ParseUnion(ParseContext context)
        {
            XmlReader reader = context.Reader;
            // Takes the "type" attribute before Read moves into the nested Select. Only "All" is
            // recognised; any other value, or none, leaves Type at its default.
            string unionType = reader["type"];
            reader.Read();
            DQueryDom condition = Parse(context);
            // Skip passes the nested </Select>, and ReadEndElement then consumes </Union>.
            reader.Skip();
            reader.ReadEndElement();

            DQUnionItem unionItem = new DQUnionItem() { Select = condition };
            if (unionType != null)
                if (unionType == "All") unionItem.Type = UnionType.All;

            return unionItem;
        }

        /// <summary>
        /// Defaults describe an unbounded range: offset 0 and length long.MaxValue. For example,
        /// offset="20" length="10" gives SelectRange(20, 10). Other attributes are ignored.
        /// </summary>
        private static SelectRange ParseRange(XmlReader reader)
        {
            long offset = 0;
            long length = long.MaxValue;
            while (reader.MoveToNextAttribute())
            {
                switch (reader.LocalName)
                {
                    case "offset": offset = XmlConvert.ToInt64(reader.Value); break;
                    case "length": length = XmlConvert.ToInt64(reader.Value); break;
                }
            }

            // Read moves from the last attribute, or the element, to the Select element's first
            // child.
            reader.Read();

            return new SelectRange(offset, length);
        }

        private static CloneableCollection<IDQSelectColumn> ParseSelectColumns(ParseContext context)
        {
            XmlReader reader = context.Reader;

            CloneableCollection<IDQSelectColumn> retCollection = new CloneableCollection<IDQSelectColumn>();

            reader.ReadXDQueryStartElement("Columns");

            // Every child must be an element; ifdef-filtered columns come back null and are not
            // added.
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                PCheck.Assert(reader.NodeType == XmlNodeType.Element, reader.NodeType.ToString());
                IDQSelectColumn binding = DQSelectColumnParser.Parse(context);
                if (binding != null)
                    retCollection.Add(binding);
            }

            reader.ReadEndElement();

            return retCollection;
        }
    }

    static class DQConditionedDomParser
    {
        /// <summary>
        /// Wraps a Where or Having element. The reader enters the element, one condition expression
        /// is parsed, and then the reader skips past what remains.
        /// </summary>
        public static DQConditionedDom Parse(ParseContext context)
        {
            XmlReader reader = context.Reader;
            reader.ReadStartElement();

            IDQExpression exprssion = DQConditionParser.Parse(context);

            reader.Skip();

            DQGroupCondition groupExpr = exprssion as DQGroupCondition;
            // A top-level group condition is flattened into the DOM's own operator and condition
            // list rather than nested inside it.
            if (groupExpr != null)
                return new DQConditionedDom(groupExpr.Operator, groupExpr.Conditions);

            DQConditionedDom dq = new DQConditionedDom();
            // A null condition gives an empty DQConditionedDom rather than a null one.
            if (exprssion != null)
                dq.Conditions.Add(exprssion);

            return dq;
        }
    }

    /// <summary>
    /// Chooses the token state from the first character of the next operand and hands it the work
    /// at once. Digits or '-' lead to a number, a single quote to a string, a letter, '"' or '_' to
    /// an identifier, and '$' to a parameter.
    /// </summary>
    class ExpressionTokenState : TokenParserState
    {
        protected override Token doParse(TokenParserMachine machine)
        {
            char firstChar = machine.Code.Peek();

            // '-' always starts a number here, so a minus sign before an identifier is not
            // accepted at operand position.
            if (firstChar >= '0' && firstChar <= '9' || firstChar == '-')
                return machine.Switch(Number).NextToken(machine);

            if (firstChar == '\'')
                return machine.Switch(String).NextToken(machine);

            if (Char.IsLetter(firstChar) || firstChar == '"' || firstChar == '_')
                return machine.Switch(Identifier).NextToken(machine); 

            if (firstChar == '$')
                return machine.Switch(Parameter).NextToken(machine);

            throw machine.Code.Error("DQL表达式错误：非法字符。位置: ");
        }
    }

    static class Helper
    {
        /// <summary>
        /// Returns true, after skipping the element, when the element is excluded. ifdef keeps it
        /// only if the parameter key is present, and ifndef only if the key is absent. Only
        /// presence is checked, so a key mapped to null still counts as defined.
        /// </summary>
        public static bool FilterIfdefs(ParseContext context)
        {
            XmlReader reader = context.Reader;

            string ifdef = reader.GetAttribute("ifdef");
            string ifndef = reader.GetAttribute("ifndef");

            PCheck.Assert(ifdef == null || ifndef == null, "ifdef和ifndef属性不能同时出现");

            if (ifdef != null && !context.Parameters.ContainsKey(ifdef)
                || ifndef != null && context.Parameters.ContainsKey(ifndef))
            {
                reader.Skip();
                return true;
            }

            return false;
        }

        public static void ReadXDQueryStartElement(this XmlReader reader, string elementName)
        {
            // Requires the element to be in the XDQuery schema namespace.
            reader.ReadStartElement(elementName, XDQuery.SchemaNamespace);
        }
    }

    /// <summary>
    /// Reads letters, digits and '_'. A leading '"' marks a quoted identifier, and a '"' ends the
    /// identifier and is consumed.
    /// </summary>
    sealed class IdentifierTokenState : TokenParserState
    {
        protected override Token doParse(TokenParserMachine machine)
        {
            List<char> identifierChars = new List<char>();

            char currentChar = machine.Code.Peek();
            bool isQuotedIdentifier = (currentChar == '"');
            if (isQuotedIdentifier) 
                machine.Code.Dequeue();

            while (machine.Code.TryDequeue(out currentChar))
            {
                if (char.IsLetterOrDigit(currentChar) || currentChar == '_')
                    identifierChars.Add(currentChar);
                else
                {
                    if (currentChar == '"')
                        break;

                    // Rollback puts back the character that ended the identifier, so the operator
                    // state reads it next.
                    machine.Code.Rollback();

                    if(isQuotedIdentifier)
                        throw machine.Code.Error("以'\"'开头的标识符，必须以'\"'结束。");

                    break;
                }
            }

            // After an operand, the tokenizer expects a binary operator next.
            machine.Switch(BinOperator);

            string strIdentifier = new string(identifierChars.ToArray());

            if (isQuotedIdentifier)
                return new Token(TokenType.Identifier, new string(identifierChars.ToArray()));

            // Only unquoted true and false become boolean constants, so "true" in double quotes
            // stays an identifier.
            if (strIdentifier == "true")
                return new Token(TokenType.Const, true);

            if (strIdentifier == "false")
                return new Token(TokenType.Const, false);
            
            return new Token(TokenType.Identifier, new string(identifierChars.ToArray()));
        }
    }

    /// <summary>
    /// Reads an optional '-', then digits and '.' characters. A trailing 'm' gives a decimal and a
    /// trailing 'd' gives a double, with the suffix consumed. Anything else is put back and the
    /// text is parsed as an Int32.
    /// </summary>
    sealed class NumberTokenState : ExpressionTokenState
    {
        protected override Token doParse(TokenParserMachine machine)
        {
            List<char> numberChars = new List<char>();
            char currentChar = machine.Code.Peek();

            if (currentChar == '-')
            {
                numberChars.Add('-');
                machine.Code.Skip();
            }

            object valObj = null;

            while (machine.Code.TryDequeue(out currentChar))
            {
                if(currentChar >= '0' && currentChar <= '9' || currentChar =='.')
                {
                    numberChars.Add(currentChar);
                    continue;
                }
                else if(currentChar=='m')
                {
                    valObj = Decimal.Parse(new string(numberChars.ToArray()));
                }
                else if(currentChar=='d')
                {
                    valObj = Double.Parse(new string(numberChars.ToArray()));
                }
                else
                {
                    machine.Code.Rollback();
                }
                
                break;
            }

            // For example, "12.5m" gives decimal 12.5 and "42" gives int 42, while "12.5" or a
            // lone "-" fails Int32 parsing and reports the error below.
            if(valObj==null)
                valObj = ParseInt32(machine, new string(numberChars.ToArray()));

            machine.Switch(BinOperator);
            return new Token(TokenType.Const, valObj);
        }

        private static int ParseInt32(TokenParserMachine machine, string val)
        {
            try{
                return Int32.Parse(val);
            }
            catch(FormatException){
                throw machine.Code.Error("'" + val + "'不是合法的整数。没有加'm'/'d'等后缀？");
            }
        }
    }

 /// <summary>
 /// Reads from '$' through the next '$'; running out of input before the closing '$' is an error.
 /// </summary>
 sealed   class ParameterTokenState : ExpressionTokenState
    {
        protected override Token doParse(TokenParserMachine machine)
        {
            List<char> chars = new List<char>();

            char currentChar = machine.Code.Dequeue();
            PCheck.Assert(currentChar == '$');
            chars.Add(currentChar);

            do
            {
                currentChar = machine.Code.Dequeue("参数必须以$结尾");
                chars.Add(currentChar);
            }
            while (currentChar != '$');

            machine.Switch(BinOperator);

            // The key includes both dollar signs, so $id$ is looked up as "$id$". A missing key
            // gives a ParamNull token with a null value instead of an error.
            string paramName = new string(chars.ToArray());
            object paramVal;
            if (machine.Parameters.TryGetValue(paramName, out paramVal))
                return new Token(TokenType.Const, paramVal);
            else
                return new Token(TokenType.ParamNull,null);
        }
    }

    /// <summary>
    /// Bundles the shared forward-only reader and parameter dictionary, so every XML parser reads
    /// from the same position.
    /// </summary>
    sealed class ParseContext
    {
        private readonly IDictionary<string, object> mParameters;
        private readonly XmlReader mReader;

        public ParseContext(XmlReader reader, IDictionary<string, object> parameters)
        {
            mReader = reader;
            mParameters = parameters;
        }

        public IDictionary<string, object> Parameters { get { return mParameters; } }
        public XmlReader Reader { get { return mReader; } }
    }

    sealed class StringTokenState : ExpressionTokenState
    {
        protected override Token doParse(TokenParserMachine machine)
        {
            machine.Code.Skip();//单引号，String开始符

            List<char> stringChars = new List<char>();

            // A backslash escapes only a single quote or another backslash, so 'it\'s' becomes
            // it's; any other escape is an error, and so is input that ends before the closing
            // quote.
            bool expectEscape = false;
            while(true)
            {
                char c = machine.Code.Dequeue("字符串格式不正确，没有使用'''结束。");

                if (expectEscape)
                {
                    expectEscape = false;

                    if (c == '\'' || c == '\\')
                        stringChars.Add(c);
                    else
                        throw machine.Code.Error("字符串格式不正确，不正确的Escape。");
                }
                else
                {
                    if (c == '\\')
                        expectEscape = true;
                    else if (c == '\'')
                        break;
                    else
                        stringChars.Add(c);
                }
            }

            machine.Switch(BinOperator);

            return new Token(TokenType.Const, new string(stringChars.ToArray()));
        }
    }

    /// <summary>
    /// An immutable pair of a token kind and its value. Constants carry their parsed value,
    /// identifiers carry their text, and ParamNull carries null.
    /// </summary>
    sealed class Token
    {
        readonly object mValue;
        readonly TokenType mType;

        public Token(TokenType type, object value)
        {
            mType = type;
            mValue = value;
        }

        public object Value { get { return mValue; } }

        public TokenType Type { get { return mType; } }
    }

    static class TokenParser
    {
        public static Queue<Token> Parse(string dql, IDictionary<string, object> parameters)
        {
            TokenParserMachine machine = new TokenParserMachine(dql, parameters);
            return machine.Parse();
        }
    }

    /// <summary>
    /// The Code queue and Parameters are shared with every token state. Current holds the state
    /// that reads the next token, and states change it through Switch.
    /// </summary>
    sealed class TokenParserMachine
    {
        public readonly CodeQueue Code;
        public readonly IDictionary<string, object> Parameters;

        public TokenParserMachine(string code, IDictionary<string, object> parameters)
        {
            Code = new CodeQueue(code);
            Parameters = parameters;
        }

        TokenParserState Current=TokenParserState.Expression;

        public Queue<Token> Parse()
        {
            Queue<Token> ret = new Queue<Token>();

            Token t;
            // The End token is enqueued too, so the queue is never empty, and DqlParser relies on
            // it to peek safely and to check for leftover input.
            do
            {
                t = Current.NextToken(this);
                ret.Enqueue(t);
            }
            while (t.Type != TokenType.End);

            return ret;
        }

        /// <summary>
        /// Returns the new state so that callers can chain a NextToken call, as
        /// ExpressionTokenState does.
        /// </summary>
        public TokenParserState Switch(TokenParserState newState)
        {
            Current = newState;
            return newState;
        }
    }
}
