/*
 * Serialises a race record with protobuf and carries it as a Base64 string, with RaceGhostData
 * included as a subtype under tag 10. The protobuf callbacks hand encoding and decoding to virtual
 * hooks. CreateSerializedString stamps Version 5 before writing, and CreateFromString rejects
 * anything whose Version is below 1.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using System;
using System.IO;
using System.Reflection;
using Utilities;

namespace Racing
{
    [ProtoContract]
    [ProtoInclude(10, typeof(Appearance.RaceGhostData))]
    public class RaceData
    {
        public enum DataType
        {
            /// <summary>
            /// NONE is -1; the real types count up from 0, so QUANTITY equals their count, 7.
            /// </summary>
            DATATYPE_NONE = -1,
            DATATYPE_TRAINING,
            DATATYPE_QUALIFYING,
            DATATYPE_TOURNAMENT,
            DATATYPE_TOURNAMENT_CLOSED,
            DATATYPE_BROADCAST,
            DATATYPE_CASH,
            DATATYPE_DUEL,
            DATATYPE_QUANTITY
        }

        [ProtoMember(1)]
        public int credit;

        [ProtoMember(3)]
        public int OperatingSystem;

        [ProtoMember(9)]
        public int OverallTime;

        [ProtoMember(4)]
        public int PhysicsVersion;

        [ProtoMember(5)]
        public IAppearanceData RacerSetup;

        [ProtoMember(6)]
        public ReplayHeader SkiSetup;

        /// <summary>
        /// Holds a DataType value as an int.
        /// </summary>
        [ProtoMember(7)]
        public int DataType2;

        [ProtoMember(8)]
        public int Version {
            get { return version; }
            protected set { version = value; }
        }

        private int version;

        public RaceData() {
        }

        /// <summary>
        /// Serialization runs the callbacks of the hierarchy's base type only: these hand them to
        /// the subtype's encodeData and decodeData.
        /// </summary>
        [ProtoBeforeSerialization]
        private void beforeSerialization() {
            encodeData();
        }

        [ProtoAfterDeserialization]
        private void afterDeserialization() {
            decodeData();
        }

        protected virtual void encodeData() {
        }

        protected virtual void decodeData() {
        }

        public RaceData(DataType dataType, int credit, ReplayHeader skiSetup, IAppearanceData racerSetup) {
            DataType2 = (int) dataType;
            this.credit = credit;
            SkiSetup = skiSetup;
            RacerSetup = racerSetup;
		}

        public override string ToString() {
            string result = "RaceData:";
            result += " OperatingSystem=" + OperatingSystem;
            result += " Credit=" + credit;
            result += " PhysicsVersion=" + PhysicsVersion;
            result += " DataType=" + DataType2;
            result += " OverallTime=" + OverallTime;
            return result;
        }

        protected static T CreateFromString<T>(string data) where T : class {
            // T must be RaceData or a subclass, and data must be non-empty; otherwise the result
            // is null with no log.
            if (!typeof(RaceData).IsAssignableFrom(typeof(T)) || string.IsNullOrEmpty(data)) {
                return null;
            }
            RaceData raceData = null;
            byte[] buffer;
            MemoryStream memory;
            try {
                buffer = Convert.FromBase64String(data);
                memory = new MemoryStream(buffer);
                // Passing typeof(T) lets protobuf build the included subtype. A bad Base64 string
                // or payload lands in the catch, which logs it and returns null.
                raceData = (RaceData) RuntimeTypeModel.Default.Deserialize(memory, null, typeof(T));
            } catch (Exception ex) {
                AppGlobals.TraceWarningMessage(ex.Message, null);
                return null;
            }
            T result = raceData as T;
            if (result == null) {
                AppGlobals.TraceWarningMessage("CreateFromString failed.", null);
                return null;
            }
            // A payload without tag 8 leaves Version at 0 and is rejected.
            if (raceData.Version < 1) {
                AppGlobals.TraceWarningMessage("CreateFromString wrong version: " + raceData.Version, null);
                return null;
            }
            return result;
        }

        public static bool TryCreateFromString(string data, out RaceData raceData) {
            raceData = CreateFromString<RaceData>(data);
            return raceData != null;
        }

        public virtual string CreateSerializedString() {
            // Stamped before writing, so every string produced here passes CreateFromString's
            // version check.
            Version = 5;
            try {
                using (MemoryStream ms = new MemoryStream()) {
                    RuntimeTypeModel.Default.Serialize(ms, this);
                    return Convert.ToBase64String(ms.ToArray());
                }
            } catch (Exception ex) {
                AppGlobals.LogException("RaceData.CreateSerializedString failed:", ex, null);
                if (ex.InnerException != null) {
                    AppGlobals.LogError("InnerException:\n" + ex.InnerException.Message, null);
                }
            }
            // A failed write yields an empty string, which CreateFromString turns into null.
            return string.Empty;
        }
    }
}
