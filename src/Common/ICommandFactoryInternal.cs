/*
 * Internal registry that maps string keys to CreateCommand factories; Add registers a factory for
 * one command type.
 */
using System.Collections.Generic;

namespace Tormera.Devices.DataCollection.Common
{
    internal interface ICommandFactoryInternal
    {
        void Add<TType>(CreateCommand method) where TType : Tormera.Common.ITormeraCommand;
        Dictionary<string, CreateCommand> TaskDictionary { get; }
    }
}
