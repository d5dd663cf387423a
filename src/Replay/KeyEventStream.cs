/*
 * Holds a recorded run as per-frame key events and position samples, serialized with protobuf-net,
 * and replays them through two cursors, idxEvent and idxPosition. readEvent and readPosition
 * return the entry at a cursor only when its frame equals the requested one, then advance, so
 * callers read frames in ascending order. The move methods reposition the cursors when seeking.
 * removeEventsAndPositions cuts the recording back to a frame and appends a type 255 marker that
 * isRewinded looks for. Version 2 data keeps values in eValue with types 0 and 1 swapped, and
 * optimizeGhostData converts to version 3 while dropping repeated events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Geometry;
using ProtoBuf;
using UnityEngine;
using Utilities;

namespace Replay
{
    [ProtoContract]
    [DefaultMember("Item")]
    public class KeyEventStream
    {
        [ProtoContract]
        public struct Event
        {
            [ProtoMember(1)]
            public int eFrame;

            [ProtoMember(2)]
            public int eNotUsed;

            [ProtoMember(3)]
            public int eType;

            [ProtoMember(4)]
            public int eValue;

            /// <summary>
            /// ZigZag encoding keeps small negative values short on the wire; version 3 data reads
            /// its values from here.
            /// </summary>
            [ProtoMember(5, DataFormat = DataFormat.ZigZag)]
            public int eValueZigZag;
        }

        [ProtoContract]
        public struct Position
        {
            [ProtoMember(1)]
            public int pFrame;

            [ProtoMember(2)]
            public int pNotUsed;

            [ProtoMember(3)]
            public Vector3D pVector;
        }

        /// <summary>
        /// Set to 2 by the constructor and to 3 by optimizeGhostData; readEvent picks the value
        /// field and the type mapping from it.
        /// </summary>
        [ProtoMember(1)]
        public int version;

        [ProtoMember(2)]
        protected List<Event> eventList = new List<Event>();

        [ProtoMember(3)]
        protected int notUsed1;

        [ProtoMember(4)]
        protected int notUsed2;

        [ProtoMember(5)]
        protected List<Position> positionList = new List<Position>();

        /// <summary>
        /// The cursors are not protobuf members, so they are not part of the serialized data.
        /// </summary>
        protected int idxEvent;

        protected int idxPosition;

        public KeyEventStream()
        {
            version = 2;
        }

        public int eventCount()
        {
            return eventList.Count;
        }

        public int positionCount()
        {
            return positionList.Count;
        }

        /// <summary>
        /// Removes every trailing entry at or after targetFrame, walking back to the first earlier
        /// entry, then appends a rewind marker at the last kept event's frame, or 0 if no event is
        /// left. Example: event frames 10, 20 and 30 with target 25 remove 30 and add the marker at
        /// frame 20. Both cursors end at the list ends, after the marker, so reads return false
        /// until more entries are added.
        /// </summary>
        public void removeEventsAndPositions(int targetFrame)
        {
            int eFrame = 0;
            for (int i = eventList.Count - 1; i >= 0; i--)
            {
                Event @event = eventList[i];
                if (@event.eFrame >= targetFrame)
                {
                    eventList.RemoveAt(i);
                }
                else
                {
                    eFrame = eventList[i].eFrame;
                    break;
                }
            }
            for (int j = positionList.Count - 1; j >= 0; j--)
            {
                if (positionList[j].pFrame >= targetFrame)
                {
                    positionList.RemoveAt(j);
                }
                else
                {
                    break;
                }
            }
            idxPosition = positionList.Count;
            addEvent(eFrame, 255, 1);
            idxEvent = eventList.Count;
        }

        /// <summary>
        /// Moves at least one entry forward and stops on the first entry whose frame is at or after
        /// targetFrame, or on the last entry. Example: frames 5, 10 and 15, starting from index 0
        /// with target 12, end at index 2.
        /// </summary>
        public void movePositionForward(int targetFrame)
        {
            if (positionList.Count == 0)
            {
                return;
            }
            if (idxPosition >= positionList.Count)
            {
                idxPosition = positionList.Count - 1;
            }
            bool searching;
            do
            {
                searching = true;
                idxPosition++;
                if (idxPosition >= positionList.Count)
                {
                    idxPosition = positionList.Count - 1;
                    searching = false;
                    continue;
                }
                Position position = positionList[idxPosition];
                int pFrame = position.pFrame;
                if (pFrame >= targetFrame)
                {
                    searching = false;
                }
            }
            while (searching);
        }

        /// <summary>
        /// Same walk as movePositionForward, over events.
        /// </summary>
        public void moveEventForward(int targetFrame)
        {
            if (eventCount() == 0)
            {
                return;
            }
            if (idxEvent >= eventCount())
            {
                idxEvent = eventCount() - 1;
            }
            bool searching;
            do
            {
                searching = true;
                idxEvent++;
                if (idxEvent >= eventCount())
                {
                    idxEvent = eventCount() - 1;
                    searching = false;
                }
                else if (eventList[idxEvent].eFrame >= targetFrame)
                {
                    searching = false;
                }
            }
            while (searching);
        }

        public void addEvent(int eFrame, int eType, int eValue)
        {
            Event item = default(Event);
            item.eFrame = eFrame;
            item.eType = eType;
            item.eValue = eValue;
            eventList.Add(item);
        }

        public void addPosition(int pFrame, Vector3D pVector)
        {
            Position item = default(Position);
            item.pFrame = pFrame;
            item.pVector = pVector;
            positionList.Add(item);
        }

        /// <summary>
        /// Three outcomes. If the cursor's frame is later, nothing is read. If it matches, the
        /// event is returned and the cursor advances. If it is earlier, the miss is traced and the
        /// cursor stays in place, so later calls also return false until a move method repositions
        /// it.
        /// </summary>
        public bool readEvent(int eFrame, out int eType, out int eValue)
        {
            eType = 0;
            eValue = 0;
            if (idxEvent >= eventCount())
            {
                return false;
            }
            Event current = eventList[idxEvent];
            if (current.eFrame > eFrame)
            {
                return false;
            }
            if (current.eFrame == eFrame)
            {
                // Version 2 stores types 0 and 1 the other way round, so they are swapped back
                // here.
                if (version < 3)
                {
                    eValue = current.eValue;
                    if (current.eType == 0)
                    {
                        eType = 1;
                    }
                    else if (current.eType == 1)
                    {
                        eType = 0;
                    }
                    else
                    {
                        eType = current.eType;
                    }
                }
                else
                {
                    eValue = current.eValueZigZag;
                    eType = current.eType;
                }
                idxEvent++;
                return true;
            }
            if (AppGlobals.isTrace())
            {
                AppGlobals.traceError("KeyEventStream::ReadEvent: missed events, frame=" + eFrame + ", event=" + current.eFrame, null);
            }
            return false;
        }

        /// <summary>
        /// Same three outcomes as readEvent, for position samples.
        /// </summary>
        public bool readPosition(int pFrame, out Vector3D pVector)
        {
            pVector = default(Vector3D);
            if (idxPosition >= positionList.Count)
            {
                return false;
            }
            Position position = positionList[idxPosition];
            if (position.pFrame > pFrame)
            {
                return false;
            }
            if (position.pFrame == pFrame)
            {
                pVector = position.pVector;
                idxPosition++;
                return true;
            }
            if (AppGlobals.isTrace())
            {
                AppGlobals.traceError("KeyEventStream::ReadState: missed events, frame=" + pFrame + ", event=" + position.pFrame, null);
            }
            return false;
        }

        /// <summary>
        /// Leaves the cursor on the first entry at or after targetFrame, scanning back from the
        /// current one, or on 0. Example: frames 5, 10 and 15, starting from index 2 with target 8,
        /// pass 10, stop at 5 and settle on index 1. From the end, if the last frame is already
        /// before targetFrame, the cursor stays at Count.
        /// </summary>
        public void movePositionBackward(int targetFrame)
        {
            if (positionList.Count == 0)
            {
                return;
            }
            if (idxPosition >= positionList.Count)
            {
                idxPosition = positionList.Count - 1;
                Position position = positionList[idxPosition];
                if (position.pFrame < targetFrame)
                {
                    idxPosition++;
                    return;
                }
            }
            bool searching;
            do
            {
                searching = true;
                idxPosition--;
                if (idxPosition < 0)
                {
                    idxPosition = 0;
                    searching = false;
                    continue;
                }
                Position position = positionList[idxPosition];
                int pFrame = position.pFrame;
                if (pFrame < targetFrame)
                {
                    idxPosition++;
                    searching = false;
                }
            }
            while (searching);
        }

        /// <summary>
        /// Same walk as movePositionBackward, over events.
        /// </summary>
        public void moveEventBackward(int targetFrame)
        {
            if (eventCount() == 0)
            {
                return;
            }
            if (idxEvent >= eventCount())
            {
                idxEvent = eventCount() - 1;
                if (eventList[idxEvent].eFrame < targetFrame)
                {
                    idxEvent++;
                    return;
                }
            }
            bool searching;
            do
            {
                searching = true;
                idxEvent--;
                if (idxEvent < 0)
                {
                    idxEvent = 0;
                    searching = false;
                    continue;
                }
                Event @event = eventList[idxEvent];
                if (@event.eFrame >= targetFrame)
                {
                    continue;
                }
                idxEvent++;
                searching = false;
            }
            while (searching);
        }

        /// <summary>
        /// True when the stream holds at least one marker added by removeEventsAndPositions.
        /// </summary>
        public bool isRewinded()
        {
            for (int i = 0; i < eventList.Count; i++)
            {
                if (eventList[i].eType == 255)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts to version 3 in place. Walking from the end, for types 0, 1 and 4 only the last
        /// event of each type within a run of adjacent same-frame events is kept. Each kept event
        /// moves its value into eValueZigZag, with types 0 and 1 swapped. Example: at frame 7, type
        /// 0 with value 1 followed by type 0 with value -1 keeps only the second, stored as type 1
        /// with eValueZigZag -1.
        /// </summary>
        public void optimizeGhostData()
        {
            version = 3;
            int lastFrame = -1;
            bool seenType0 = false;
            bool seenType1 = false;
            bool seenType4 = false;
            int removedCount = 0;
            for (int j = eventList.Count - 1; j >= 0; j--)
            {
                Event value = eventList[j];
                bool isDuplicate = false;
                int eFrame = value.eFrame;
                if (eFrame == lastFrame)
                {
                    switch (value.eType)
                    {
                        case 0:
                            isDuplicate = seenType0;
                            break;
                        case 1:
                            isDuplicate = seenType1;
                            break;
                        case 4:
                            isDuplicate = seenType4;
                            break;
                    }
                }
                else
                {
                    seenType0 = false;
                    seenType1 = false;
                    seenType4 = false;
                }
                switch (value.eType)
                {
                    case 0:
                        seenType0 = true;
                        break;
                    case 1:
                        seenType1 = true;
                        break;
                    case 4:
                        seenType4 = true;
                        break;
                }
                if (isDuplicate)
                {
                    // Removing at j while walking down leaves the indices still to visit
                    // unchanged.
                    eventList.RemoveAt(j);
                    removedCount++;
                }
                else
                {
                    value.eValueZigZag = value.eValue;
                    value.eValue = 0;
                    if (value.eType == 0)
                    {
                        value.eType = 1;
                    }
                    else if (value.eType == 1)
                    {
                        value.eType = 0;
                    }
                    // Event is a struct, so the changed copy is written back in place of the old
                    // element.
                    eventList.RemoveAt(j);
                    eventList.Insert(j, value);
                }
                lastFrame = eFrame;
            }
            if (AppGlobals.isTrace())
            {
                AppGlobals.trace(LogCat.PHYSICS, "doppelte Events entfernt: " + removedCount, null);
            }
        }
    }
}
