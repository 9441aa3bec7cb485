/*
 * Pooled holder in the world that carries at most one atmosphere, marker and cinematic block, plus
 * an uncommitted preview of each. Adding a block fills an empty slot, fires the matching change
 * event and registers the block with GmBlockManager or MarkerManager. Deleting unregisters it and,
 * once all three slots are empty, sends the holder back to its factory. Each frame, Update shows a
 * child visual for every filled or previewed slot, stacks the visible ones and spins the marker
 * child.
 */
using System;

using UnityEngine;

using Bounce.TaleSpire.AssetManagement;
using Bounce.Singletons;
using Unity.Mathematics;
using DataModel;
using TaleSpire.Atmosphere;

namespace TaleSpire.GameMaster.Blocks
{
    public class GMDataBlockBase : FactoryItemBehaviour
    {
        /// <summary>
        /// Degrees per second added to the marker spin once hinting stops; at 2000 and 60 fps, this
        /// is about 33 degrees per frame.
        /// </summary>
        [SerializeField]
        private float _spinOutSpeed = 2000;

        /// <summary>
        /// Child visuals indexed 0 cinematic, 1 atmosphere and 2 marker, so Update needs at least
        /// three entries.
        /// </summary>
        [SerializeField]
        private Transform[] _blocks;

        /// <summary>
        /// Raised on every assignment through the matching property, including null and unchanged
        /// values.
        /// </summary>
        public event Action<AtmosphereBlock> OnAtmosphereChange;
        public event Action<MarkerBlock>     OnMarkerChange;
        public event Action<CinematicBlock>     OnCinematicChange;

        private bool _released;

        private AtmosphereBlock atmosphereBlock;
        private MarkerBlock     markerBlock;
        private CinematicBlock  cinematicBlock;

        private float _markerSpinAngle;

        public AtmosphereBlock AtmosphereBlock
        {
            get
            {
                return atmosphereBlock;
            }
            set
            {
                atmosphereBlock = value;
                OnAtmosphereChange?.Invoke(value);
            }
        }

        public MarkerBlock MarkerBlock
        {
            get
            {
                return markerBlock;
            }
            set
            {
                markerBlock = value;
                OnMarkerChange?.Invoke(value);
            }
        }

        public CinematicBlock CinematicBlock
        {
            get
            {
                return cinematicBlock;
            }
            set
            {
                cinematicBlock = value;
                NotifyChangeToCinematic();
            }
        }

        public float3 WorldPosition
        {
            get
            {
                return transform.position;
            }
        }

        /// <summary>
        /// A preview block only makes its child visual appear; committing or deleting a real block
        /// clears the matching preview.
        /// </summary>
        public CinematicBlock PreviewCinematicBlock;
        public AtmosphereBlock PreviewAtmosphereBlock;
        public MarkerBlock PreviewMarkerBlock;

        /// <summary>
        /// Resets the release guard so a re-hired holder can be released once more.
        /// </summary>
        protected override void OnHire()
        {
            _released = false;
            base.OnHire();
        }

        /// <summary>
        /// Releases the GMDataBlock back into the GMBlockManagers factory system.
        /// Can only be done once per GMDataBlock.
        /// </summary>
        public void Release()
        {
            if (!_released)
            {
                    _released = true;
                    ForceReturnToFactory();
            }

        }

        private void NotifyChangeToCinematic()
        {
            OnCinematicChange?.Invoke(CinematicBlock);
        }

        /// <summary>
        /// Only an empty slot accepts data; otherwise it returns false and keeps the current block.
        /// Listeners hear of the new block before GmBlockManager registers it.
        /// </summary>
        public bool TryAddingAtmosphere(AtmosphereBlock data)
        {

            if (AtmosphereBlock == null)
            {
                AtmosphereBlock = data;
                PreviewAtmosphereBlock = null;
                GmBlockManager.AddAtmosphereBlock(data);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule for markers, but the caller cannot tell whether the marker was taken.
        /// </summary>
        public void TryAddingMarker(MarkerBlock data)
        {
            if (markerBlock == null)
            {
                MarkerBlock = data;
                PreviewMarkerBlock = null;
                MarkerManager.AddMarker(data);
            }
        }

        public bool TryAddingCinematic(CinematicBlock data)
        {

            if (CinematicBlock == null)
            {
                CinematicBlock = data;
                PreviewCinematicBlock = null;
                GmBlockManager.AddCinematicBlock(data);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks each slot separately, so an id matching more than one block removes each of them;
        /// the marker id is compared through its Value.
        /// </summary>
        public void OnBlockRemoved(Bounce.Unmanaged.NGuid id)
        {
            if (AtmosphereBlock != null && AtmosphereBlock.Id == id)
            {
                DeleteAtmosphere();
            }

            if (markerBlock != null && markerBlock.Id.Value == id)
            {
                DeleteMarker();
            }

            if (CinematicBlock != null && CinematicBlock.Id == id)
            {
                DeleteCinematic();
            }
        }

        /// <summary>
        /// Unregisters the block before clearing the slot; if this was the last filled slot,
        /// CheckDelete returns the holder to its factory.
        /// </summary>
        public void DeleteAtmosphere()
        {
            if (AtmosphereBlock != null)
            {
                SimpleSingletonBehaviour<GmBlockManager>.Instance.RemoveGmBlock(AtmosphereBlock);

                AtmosphereBlock = null;
                PreviewAtmosphereBlock = null;
                CheckDelete();
            }
        }

        public void DeleteMarker()
        {
            if (markerBlock != null)
            {
                MarkerManager.RemoveMarker(markerBlock.Id);

                MarkerBlock = null;
                PreviewMarkerBlock = null;
                CheckDelete();
            }
        }

        public void DeleteCinematic()
        {
            if (CinematicBlock != null)
            {
                SimpleSingletonBehaviour<GmBlockManager>.Instance.RemoveGmBlock(CinematicBlock);

                CinematicBlock = null;
                PreviewCinematicBlock = null;
                CheckDelete();
            }
        }

        private void CheckDelete()
        {
            if (AtmosphereBlock == null && markerBlock == null && CinematicBlock == null)
            {
                ForceReturnToFactory();
            }
        }

        /// <summary>
        /// Snaps visible children back to the base so Update slides them up into place again.
        /// </summary>
        void OnEnable()
        {
            for (var i = 0; i < _blocks.Length; i++)
            {
                if (_blocks[i].gameObject.activeSelf)
                {
                    _blocks[i].localPosition = Vector3.zero;
                }
            }
        }

        void Update()
        {
            _blocks[0].gameObject.SetActive(CinematicBlock != null || PreviewCinematicBlock != null);
            _blocks[1].gameObject.SetActive(AtmosphereBlock != null || PreviewAtmosphereBlock != null);
            _blocks[2].gameObject.SetActive(markerBlock != null|| PreviewMarkerBlock != null);

            // Visible children stack from 0.4 in steps of 0.52, so with all three shown they head
            // to 0.4, 0.92 and 1.44, and hidden ones leave no gap. A lerp factor of deltaTime
            // times 12 covers about a fifth of the remaining distance per frame at 60 fps.
            Vector3 blockLocalPosition = new Vector3(0, 0.4f, 0);

            for (var i = 0; i < _blocks.Length; i++)
            {
                if (_blocks[i].gameObject.activeSelf)
                {
                    _blocks[i].localPosition = Vector3.Lerp(_blocks[i].localPosition, blockLocalPosition, Time.deltaTime * 12f);
                    blockLocalPosition.y += 0.52f;
                }
            }

            // While this marker is hinted, its rotation follows the hint angle. Afterwards, a
            // nonzero angle keeps growing until it passes 360, then resets to 0 and stops; for
            // example, 300 plus 33 per frame gives 333, then 366, which becomes 0.
            if (markerBlock != null)
            {
                if (MarkerManager.ActiveHintedMarkerId == markerBlock.Id)
                {
                    // The C# remainder keeps the sign, so a hint angle of -30 stays -30.
                    _markerSpinAngle = MarkerManager.HintAngle % 360.0f;
                    _blocks[2].transform.localRotation = Quaternion.Euler(0f, _markerSpinAngle, 0f);
                }
                else
                {
                    if (_markerSpinAngle != 0f)
                    {
                        _markerSpinAngle += _spinOutSpeed * Time.deltaTime;

                        if (_markerSpinAngle > 360f)
                        {
                            _markerSpinAngle = 0f;
                        }

                        _blocks[2].transform.localRotation = Quaternion.Euler(0f, _markerSpinAngle, 0f);
                    }
                }
            }
        }

        private void ClearEvents()
        {
            OnAtmosphereChange = null;
            OnMarkerChange = null;
            OnCinematicChange = null;
        }

        /// <summary>
        /// Goes through the setters, so each change event fires with null unless ClearEvents has
        /// already run.
        /// </summary>
        public void ClearData()
        {
            AtmosphereBlock = null;
            MarkerBlock = null;
            CinematicBlock = null;
            ClearPreviewData();
        }

        public void ClearPreviewData()
        {
            PreviewMarkerBlock = null;
            PreviewAtmosphereBlock = null;
            PreviewCinematicBlock = null;
        }

        /// <summary>
        /// Clears listeners before data so the holder's own reset is not reported, then hides every
        /// child; blocks are not unregistered from the managers here.
        /// </summary>
        protected override void OnReturnToFactory()
        {
            ClearEvents();
            ClearData();
            for (var i = 0; i < _blocks.Length; i++)
            {
                _blocks[i].gameObject.SetActive(false);
            }
            base.OnReturnToFactory();
        }
    }
}
