/*
 * Implements the board modification tracker as a no-op. Every load check reports the area as
 * loaded, and every mark-modified overload and OnMessage report success. None of them record or
 * enqueue anything, and OnMessageDontMarkModified does nothing.
 */
using System.Diagnostics.CodeAnalysis;
using Bounce.Mathematics;

namespace DataModel
{
    public sealed class DummyBoardModificationTracker : IBoardModificationTracker
    {
        public bool OnMessage(short3 zoneCoord, in Spaghet.Runtime.StateMessage stateMessage) => true;

        public void OnMessageDontMarkModified(SubBoardSectorId id, in Spaghet.Runtime.StateMessage stateMessage)
        {
        }

        /// <summary>
        /// Because these checks return true, callers never see an area as pending load, so nothing
        /// waits on loading.
        /// </summary>
        public bool CheckIfIsAreaLoadedEnqueuingIfNot(short3 zoneCoord) => true;

        public bool CheckIfIsAreaLoadedEnqueuingIfNot(short3 minZoneCoord, short3 maxZoneCoord) => true;

        public bool MarkAreaModifiedOrEnqueueIfNotLoaded(short3 zoneCoord, Board.ChangeKind changeKind) => true;
        public bool MarkAreaModifiedOrEnqueueIfNotLoaded(Zone zone, Board.ChangeKind changeKind) => true;

        public bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardSectorId id, Board.ChangeKind changeKind) => true;

        public bool MarkAreaModifiedOrEnqueueIfNotLoaded(short3 minZoneCoord, short3 maxZoneCoord, Board.ChangeKind changeKind) => true;

        public bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardId subBoardId, SectorId sectorId, Board.ChangeKind changeKind) => true;

        public bool MarkAreaModifiedOrEnqueueIfNotLoaded(SubBoardId minSubBoard, SectorId minSector, SubBoardId maxSubBoard, SectorId maxSector, Board.ChangeKind changeKind) => true;
    }
}
