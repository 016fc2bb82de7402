/*
 * Exposes one dictionary through name-based parameter lookups, where "FileList" is the only name
 * that GetValue or SetValue acts on. Any other name reads back as null and is ignored on write,
 * though it is still logged. Add writes into whichever dictionary is current, so entries added
 * before a SetValue("FileList") stay with the replaced dictionary. The generic overloads wrap the
 * object ones and turn cast failures into a logged default.
 */
using System;
using System.Collections.Generic;

using log4net;

namespace Tormera.Devices.DataCollection
{
    public class ResolverDictionary<TKey, TValue> : Tormera.Common.IContext, Tormera.Common.IParameterResolver
    {
        private readonly ILog _logger = LogManager.GetLogger(typeof(Tormera.Communications.IDevice));

        private Dictionary<TKey, TValue> _fileList = new Dictionary<TKey, TValue>();

        public void Add(KeyValuePair<TKey, TValue> fileItem)
        {
            // Dictionary.Add throws ArgumentException on a duplicate key rather than overwriting
            // the existing entry.
            this._fileList.Add(fileItem.Key, fileItem.Value);
        }

        public object GetValue(string parameterName)
        {
            this._logger.DebugFormat("Context processing. Requested {0}", parameterName);
            object retVal;
            switch (parameterName)
            {
                case "FileList":
                    // The live dictionary is handed out, so a caller that modifies it changes this
                    // object's contents.
                    retVal = _fileList;
                    break;

                default:
                    retVal = null;
                    break;
            }
            if (retVal != null)
            {
                this._logger.DebugFormat("Context processing. Returning {0}", retVal);
            }
            else
            {
                this._logger.Debug("Context processing. Returning Null!");
            }
            return retVal;
        }

        public TType GetValue<TType>(string parameterName)
        {
            var retVal = default(TType);
            try
            {
                // A value of the wrong type is caught here and leaves default(TType); for example
                // GetValue<string>("FileList") logs the failure and returns null.
                retVal = (TType)GetValue(parameterName);
            }
            catch (InvalidCastException)
            {
                this._logger.DebugFormat("Could not cast value to the required type {0}.", typeof (TType).FullName);
            }
            return retVal;
        }

        public void SetValue(string parameterName, object theValue)
        {
            this._logger.DebugFormat("Context processing. Requested {0}", parameterName);
            switch (parameterName)
            {
                case "FileList":
                    // A value that is not this dictionary type throws InvalidCastException here,
                    // and only the generic overload catches it.
                    _fileList = (Dictionary<TKey, TValue>)theValue;
                    break;
            }

            if (theValue != null)
            {
                this._logger.DebugFormat("Context processing. Setting {0}", theValue);
            }
            else
            {
                this._logger.Debug("Context processing. Returning Null!");
            }
        }


        public void SetValue<TType>(string parameterName, TType theValue)
        {
            try
            {
                SetValue(parameterName, (object)theValue);
            }
            catch (InvalidCastException)
            {
                this._logger.DebugFormat("Could not cast value to the required type {0}.", typeof(TType).FullName);
            }
        }
    }
}
