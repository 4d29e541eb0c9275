// Stand-in for the iBATIS.NET statement objects the program reaches: IStatement (with its Sql),
// IMappedStatement (with its PreparedCommand) and the RequestScope that carries the command made
// for one call.
using System;
using System.Collections.Generic;
using System.Data;
using IBatisNet.DataMapper.Commands;
using IBatisNet.DataMapper.Configuration.Sql;
using IBatisNet.DataMapper.Configuration.Statements;
using IBatisNet.DataMapper.MappedStatements;
using IBatisNet.DataMapper.Scope;

namespace IBatisNet.DataMapper.Configuration.Statements
{
    public interface IStatement
    {
        ISql Sql { get; }
    }

    /// <summary>One &lt;select|insert|update|delete|statement&gt; of a statement file.</summary>
    public class Statement : IStatement
    {
        internal static readonly HashSet<string> Kinds = new HashSet<string> { "select", "insert", "update", "delete", "statement" };

        private readonly Lazy<Type> resultType;

        internal Statement(string resultClass, IDictionary<string, string> aliases)
        {
            // Resolved on first use, when the assembly that holds the class is loaded.
            this.resultType = new Lazy<Type>(() => ResultMapper.ResolveType(resultClass, aliases));
        }

        /// <summary>The resultClass type, or null when the statement names none.</summary>
        public Type ResultType { get { return this.resultType.Value; } }
        public ISql Sql { get; internal set; }
    }
}

namespace IBatisNet.DataMapper.MappedStatements
{
    public interface IMappedStatement
    {
        IStatement Statement { get; }
        IPreparedCommand PreparedCommand { get; }
    }

    public class MappedStatement : IMappedStatement
    {
        private static readonly IPreparedCommand preparedCommand = new PreparedCommand();

        internal MappedStatement(Statement statement)
        {
            Statement = statement;
        }

        public Statement Statement { get; private set; }
        IStatement IMappedStatement.Statement { get { return Statement; } }
        public IPreparedCommand PreparedCommand { get { return preparedCommand; } }
    }
}

namespace IBatisNet.DataMapper.Commands
{
    public interface IPreparedCommand
    {
        /// <summary>Makes the command for the scope's SQL and parameters on the session's connection, into scope.IDbCommand.</summary>
        void Create(RequestScope request, ISqlMapSession session, IStatement statement, object parameterObject);
    }

    public class PreparedCommand : IPreparedCommand
    {
        public void Create(RequestScope request, ISqlMapSession session, IStatement statement, object parameterObject)
        {
            IDbCommand command = session.CreateCommand(CommandType.Text);
            command.CommandText = request.PreparedSql;
            foreach (var parameter in request.Parameters)
            {
                IDbDataParameter p = command.CreateParameter();
                p.ParameterName = parameter.Key;
                p.Value = parameter.Value;
                command.Parameters.Add(p);
            }
            request.IDbCommand = command;
        }
    }
}

namespace IBatisNet.DataMapper.Scope
{
    /// <summary>One execution of a statement: the SQL as rendered for the parameter object, its bound values and the command.</summary>
    public class RequestScope
    {
        internal RequestScope(string preparedSql, IList<KeyValuePair<string, object>> parameters)
        {
            PreparedSql = preparedSql;
            Parameters = parameters;
        }

        public string PreparedSql { get; private set; }
        public IList<KeyValuePair<string, object>> Parameters { get; private set; }
        public IDbCommand IDbCommand { get; set; }
    }
}
