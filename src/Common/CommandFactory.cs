/*
 * Maps command types, keyed by full type name, to creation delegates. GetCommand calls the
 * delegate on every request and returns default when no entry exists.
 */
using System.Collections.Generic;
using Tormera.Common;

namespace Tormera.Devices.DataCollection.Common
{
    public class CommandFactory : ICommandFactoryInternal
    {
        public CommandFactory()
        {
            TaskDictionary = new Dictionary<string, CreateCommand>();
        }

        public TType GetCommand<TType>() where TType : ITormeraCommand
        {
            TType command = default(TType);
            var fullName = typeof(TType).FullName;
            if (fullName != null)
                if (TaskDictionary.ContainsKey(fullName))
                {
                    // The cast throws an InvalidCastException if the delegate returns an object of
                    // another type.
                    command = (TType) TaskDictionary[fullName]();
                }


            return command;
        }

        public void Add<TType>(CreateCommand method) where TType : ITormeraCommand
        {
            if (!string.IsNullOrEmpty(typeof(TType).FullName))
                TaskDictionary.Add(typeof(TType).FullName, method);
        }

        public Dictionary<string, CreateCommand> TaskDictionary { get; private set; }
    }
}
