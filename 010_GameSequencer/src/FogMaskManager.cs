/*
 * Clears fog of war for the zones around a viewpoint by running a compute shader and folding its
 * result into each zone's fog data. RemoveFogUsingView queues one pooled task per nearby zone that
 * has fog data for party 0, and Update runs those tasks one at a time. Dispatch binds the view
 * cubemap, view position and zone origin, then starts an async readback of the shared mask buffer.
 * Once the readback is done, UpdateProcess copies the mask out and schedules a zone job followed
 * by ReturnToPoolJob. The pool is lock-guarded because ReturnToPoolJob adds tasks back from job
 * code, and a disposed task never re-enters it.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Bounce;
using Bounce.ManagedCollections;
using Bounce.Mathematics;
using Bounce.Singletons;
using DataModel;
using Unity.Collections;
using Debug = UnityEngine.Debug;
using Unity;
using Unity.Jobs;
using UnityEngine;
using UnityEngine.Rendering; 
using VoxelSize = Bounce.Mathematics.short3;

public class FogMaskManager : SimpleSingletonBehaviour<FogMaskManager>
{
    [SerializeField] 
    private ComputeShader? _fogOfWarShader;
    private static int     _computeUpdateMaskKernelId;
    
    private const string VIEW_POSITION_PROPERTY_NAME = "TS_FogOfWar_ViewPosition";
    private static int   _viewPositionPropertyId;
    
    private const string ZONE_ORIGIN_PROPERTY_NAME = "TS_FogOfWar_ZoneOrigin";
    private static int   _zoneOriginPropertyId;
    
    private const string CUBE_PROPERTY_NAME = "TS_ViewPoint_Cube";
    private static int   _cubePropertyId;

    private const string MASK_BUFFER_PROPERTY_NAME = "TS_FogOfWar_MaskBuffer";
    private static int   _maskBufferPropertyId;

    private static ComputeBuffer? _maskBuffer;

    /// <summary>
    /// ceil(1.875) is 2, so RemoveFogUsingView visits zones up to 2 away on each axis: a 5 by 5 by
    /// 5 block of at most 125 zones.
    /// </summary>
    private static readonly short  FOG_OF_WAR_ZONE_RANGE  = (short) Unity.Mathematics.math.ceil(1.875f);
    /// <summary>
    /// Tasks waiting for dispatch; unlike the pool it has no lock.
    /// </summary>
    private static readonly Queue<ComputeFogUpdateMaskTask> _taskQueue   = new Queue<ComputeFogUpdateMaskTask>();
    private static readonly List<ComputeFogUpdateMaskTask>  _taskObjPool = new List<ComputeFogUpdateMaskTask>();
    private static readonly object _taskObjPoolLock = new object();

    private static ComputeFogUpdateMaskTask? _currentTask;

    /// <summary>
    /// Holds one zone's pass: the view map taken in Reset is released when the readback finishes or
    /// the task is cancelled, while the mask array lives across reuses until Dispose.
    /// </summary>
    private class ComputeFogUpdateMaskTask
    {
        private Zone? _zone;

        private ViewPointManager.ViewMap?        _viewMap;
        /// <summary>
        /// 256 ushorts fill 512 bytes, the same size as the 128 four-byte elements of _maskBuffer,
        /// so the whole readback copies in with CopyFrom.
        /// </summary>
        private NativeArray<ushort>              _updateMask;
        private AsyncGPUReadbackRequest _currentAsyncReadback;
        /// <summary>
        /// Handle of the last scheduled zone and return jobs; the next zone job and the final
        /// dispose of _updateMask both wait on it.
        /// </summary>
        private JobHandle               _dependsOn;
        private bool                    _disposed;

        public ComputeFogUpdateMaskTask()
        {
            _updateMask = new NativeArray<ushort>(256, Allocator.Persistent);
        }
        
        public void Reset(Zone zone, ViewPointManager.ViewMapRef viewMapRef)
        {
            BDebug.AssertHard(!_disposed, "Attempt to Reset disposed ComputeFogUpdateMaskTask");
            // Reset needs a task whose previous view map was released by UpdateProcess or Cancel;
            // a second Reset without that trips the assert.
            BDebug.AssertHard(_viewMap == null, "Attempt to Reset a {0} when _viewMap is not null", nameof(ComputeFogUpdateMaskTask));
            _zone    = zone;
            _viewMap = ViewPointManager.TakeViewMap(viewMapRef);
        }

        public void Dispose()
        {
            BDebug.AssertHard(!_disposed, "ComputeFogUpdateMaskTask already disposed");
            _disposed = true;
            if (_updateMask.IsCreated)
            {
                // Disposing against _dependsOn defers freeing the array until the jobs still
                // reading it have finished.
                _updateMask.Dispose(_dependsOn);
            }
            if (_viewMap != null)
            {
                _viewMap.ReleaseReference();
                _viewMap = null;
            }
            _updateMask = default;
            _currentAsyncReadback = default;
            _dependsOn = default;
        }

        public bool Dispatch()
        {
            if (HasInstance)
            {
                var shader = Instance._fogOfWarShader;
                shader.SetTexture(_computeUpdateMaskKernelId, _cubePropertyId, _viewMap.Cubemap);
                shader.SetVector(_viewPositionPropertyId, (Vector3) _viewMap.ViewPosition);
                shader.SetVector(_zoneOriginPropertyId, (Vector3) _zone.Origin);

                // Every task shares the single _maskBuffer bound at setup, which is why Update
                // never dispatches another task before this readback is done.
                shader.Dispatch(_computeUpdateMaskKernelId, 16, 1, 1);
                _currentAsyncReadback = AsyncGPUReadback.Request(_maskBuffer);
                return true;
            }
            else
            {
                _currentAsyncReadback = default;
                return false;
            }
        }

        public bool UpdateProcess()
        {
            if (_currentAsyncReadback.done)
            {
                if (_currentAsyncReadback.hasError)
                {
                    // On error the mask is not applied and no ReturnToPoolJob is scheduled, so the
                    // task does not go back to the pool.
                    Debug.Log("Aw, fog mask compute failed");
                }
                else
                {
                    // Copying into the task's own array lets the zone job read the mask after this
                    // call returns; ReturnToPoolJob is chained after that job, so the task
                    // re-enters the pool only once nothing still reads _updateMask.
                    _updateMask.CopyFrom(_currentAsyncReadback.GetData<ushort>());
                    _dependsOn = ReturnToPoolJob.Create(this)
                        .Schedule(_zone!.ApplyFogRowsUsingAnd(_updateMask, _dependsOn));
                }
                _viewMap.ReleaseReference(); 
                _viewMap = null;
                _currentAsyncReadback = default;
                _zone = null;
                return true;
            }
            return false;
        }
        
        public void Cancel()
        {
            BDebug.AssertHard(_viewMap != null, "Cancel called on completed task");
            _viewMap.ReleaseReference();
            _viewMap = null;
            _currentAsyncReadback = default;
            _zone = null;
        }

        private struct ReturnToPoolJob : IJob
        {
            /// <summary>
            /// A job struct cannot hold a managed reference, so the task travels as a GCHandle that
            /// Execute frees.
            /// </summary>
            public GCHandle _task;
            
            public static ReturnToPoolJob Create(ComputeFogUpdateMaskTask task)
            {
                return new ReturnToPoolJob { _task = GCHandle.Alloc(task) };
            }
            
            public void Execute()
            {
                var task = (ComputeFogUpdateMaskTask) _task.Target!;
                _task.Free();
                // A task disposed while its jobs were pending, for example by a board change, is
                // dropped instead of returning to the pool.
                if (!task._disposed)
                {
                    // Execute may run off the main thread, hence the lock shared with
                    // GetTaskObject.
                    lock (_taskObjPoolLock)
                    {
                        _taskObjPool.Add(task);
                    }
                }
            }
        }
    }

    protected override void OnSetupInternals()
    {
        _maskBuffer = new ComputeBuffer(128, 4, ComputeBufferType.Structured);
        
        _computeUpdateMaskKernelId = _fogOfWarShader!.FindKernel("TS_FogOfWar_ComputeUpdateMask");
                
        _cubePropertyId        = Shader.PropertyToID(CUBE_PROPERTY_NAME);
        _maskBufferPropertyId  = Shader.PropertyToID(MASK_BUFFER_PROPERTY_NAME);
        _viewPositionPropertyId = Shader.PropertyToID(VIEW_POSITION_PROPERTY_NAME);
        _zoneOriginPropertyId   = Shader.PropertyToID(ZONE_ORIGIN_PROPERTY_NAME);
        
        _fogOfWarShader.SetVector(_viewPositionPropertyId, Vector3.zero);
        _fogOfWarShader.SetVector(_zoneOriginPropertyId, Vector3.zero);
        // The buffer is bound to the kernel once here; each Dispatch only rebinds the cubemap and
        // the two vectors.
        _fogOfWarShader.SetBuffer(_computeUpdateMaskKernelId, _maskBufferPropertyId, _maskBuffer);
        
        // Removing before adding keeps the handler subscribed once even if setup runs again.
        BoardSessionManager.OnCurrentBoardChanged -= OnCurrentBoardChanged;
        BoardSessionManager.OnCurrentBoardChanged += OnCurrentBoardChanged;
    }

    protected override void OnInstanceSetup()
    {

    }

    protected override void OnInstanceDestroy()
    {
        // Completely nuke shared pool
        lock (_taskObjPoolLock)
        {
            var count = _taskObjPool.Count;
            for (int i = 0; i < count; i++)
            {
                _taskObjPool[i].Dispose();
            }
            _taskObjPool.Clear();
        }

        while (_taskQueue.Count > 0)
        {
            _taskQueue.Dequeue().Dispose();
        }

        _maskBuffer?.Dispose();
        _currentTask?.Dispose();
    }

    private void OnCurrentBoardChanged()
    {
        // Lets kill any queued presentation changes if the board has concluded their mission in life
        if (BoardSessionManager.Board == null)
        {
            // Queued tasks were never dispatched in this use, so disposing them just releases
            // their view maps and arrays.
            while (_taskQueue.Count > 0)
            {
                _taskQueue.Dequeue().Dispose();
            }
            _taskQueue.Clear();

            _currentTask?.Dispose();
            _currentTask = null;
        }
    }

    private void Update()
    {
        // Only one task is in flight; the next is dequeued only after UpdateProcess reports the
        // current readback done, so consecutive zones never overwrite _maskBuffer mid-readback.
        if (_currentTask == null)
        {
            if (_taskQueue.Count > 0)
            {
                _currentTask = _taskQueue.Dequeue();
                _currentTask.Dispatch();
            }
        }
        else
        {
            if (_currentTask.UpdateProcess())
            {
                _currentTask = null;
            }
        }
    }

    public void RemoveFogUsingView(ViewPointManager.ViewMapRef viewMapRef)
    {
        var board = BoardSessionManager.Board;

        // For example, a view in zone (3,0,-1) scans x 1..5, y -2..2 and z -3..1, all inclusive.
        var originZonePos = BoardMath.PosToZoneCoord(viewMapRef.ViewPosition);

        var minZone = originZonePos - FOG_OF_WAR_ZONE_RANGE;
        var maxZone = originZonePos + FOG_OF_WAR_ZONE_RANGE;
                
        
        for (short x = minZone.x; x <= maxZone.x; x++)
        {
            for (short y = minZone.y; y <= maxZone.y; y++)
            {
                for (short z = minZone.z; z <= maxZone.z; z++)
                {
                    if (board.TryGetZone(x, y, z, out var zone) && zone.HasPartyFowData(0))
                    {
                        _taskQueue.Enqueue(GetTaskObject(zone, ref viewMapRef));
                    }
                }
            }
        }
    }
    
    private ComputeFogUpdateMaskTask GetTaskObject(Zone zone, ref ViewPointManager.ViewMapRef viewMap) 
    {
        ComputeFogUpdateMaskTask? task;
        lock (_taskObjPoolLock)
        {
            if (!_taskObjPool.TryPopLastElement(out task))
            {
                task = new ComputeFogUpdateMaskTask();
            }
        }
        task.Reset(zone, viewMap);
        return task;
    }
}
