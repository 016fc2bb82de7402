/*
 * Holds one step of a configuration walk: the object id, the setup object block and a byte buffer.
 * Read decodes the buffer into the object, and Write serialises the object back into the buffer.
 */
using System;
using System.IO;
using Tormera.Common;
using Tormera.Devices.DataCollection.ADR.Setup;

namespace Tormera.Devices.DataCollection.ADR
{
    class AdrConfigurationStep : IAdrConfigurationStep
    {
        internal readonly AdrByteArray Data = new AdrByteArray();

        public IAdrObject ObjectId {get; internal set;}

        public IAdrObjectBlock Object {get; internal set;}

        public string Name {get; internal set;}

        public int StepsCompleted {get; internal set;}

        public int StepsInProcess {get; internal set;}

        public void Read()
        {
            try
            {
                // The whole buffer is passed, so Data must be filled before Read is called.
                Object.Read(Data.Data, Data.Data.Length);
            }
            catch (Exception ex)
            {
                // Any failure is rethrown with the object id attached and the original exception
                // kept as the inner one.
                throw new InvalidOperationException(String.Format("Exception processing Object with ID {0}. Data = {1}",ObjectId.GetId(), Data?.Data), ex);
            }
        }

        public void Write()
        {
            MemoryStream ms = new MemoryStream();
            Object.Write(ms);
            // Replaces the buffer rather than appending to it, so repeated writes keep only the
            // latest serialisation.
            Data.Data = ms.ToArray();
        }

        public override string ToString()
        {
            return String.Format("{{AdrConfigurationStep ObjectId:{0}}}",ObjectId.GetId());
        }
    }
}
