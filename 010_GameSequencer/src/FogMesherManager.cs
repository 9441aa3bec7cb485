/*
 * Turns fog-of-war masks into meshes on job threads and hands each finished mesh to its zone
 * presentation. EnqueueCreateMesh takes a pooled JobData, schedules the mesher chosen by _mesher
 * after the given dependency, and records the handle, data and block in _inProgress. Update polls
 * that list each frame, completes finished jobs, passes the data to SetFogOfWarMesh and returns
 * it, cleared, to the pool. The marching cubes offsets table is built at setup and disposed at
 * teardown.
 */
using System;
using System.Collections.Generic;
using Bounce.ManagedCollections;
using Bounce.Singletons;
using DataModel;
using Unity.Collections;
using Unity;
using Unity.Mathematics;
using Unity.Jobs;
using UnityEngine;

public class FogMesherManager : SimpleSingletonBehaviour<FogMesherManager>
{
	public enum MesherKind
	{
		MarchingCubes,
		Greedy,
	}

	public Material DummyMaterial;

	[SerializeField] private MesherKind _mesher = MesherKind.MarchingCubes;

	private static NativeArray<float3> _marchingCubeOffsetsTable;
	
	public class JobData : IDisposable, IFogData
	{
		/// <summary>
		/// Lists start with room for 8000 entries and are cleared, not freed, between uses, so
		/// pooled data keeps its capacity.
		/// </summary>
		public readonly NativeList<Vector3> Vertices = new NativeList<Vector3>(8000, Allocator.Persistent);
		public readonly NativeList<int>     Indices  = new NativeList<int>(8000, Allocator.Persistent);
		public readonly NativeList<Vector3> Normals  = new NativeList<Vector3>(Allocator.Persistent);

		public void Reset()
		{
			Vertices.Clear();
			Indices.Clear();
			Normals.Clear();
		}

		public void Dispose()
		{
			Vertices.Dispose();
			Indices.Dispose();
			Normals.Dispose();
		}

		public Mesh ToMesh()
		{
			return ToMesh(new Mesh());
		}
		
		/// <summary>
		/// Fills a caller's Mesh so an existing mesh object can be refilled in place.
		/// </summary>
		public Mesh ToMesh(Mesh fowMesh)
		{
			fowMesh.SetVertices(Vertices.AsArray());
			fowMesh.SetNormals(Normals.AsArray());
			fowMesh.SetIndices(Indices.AsArray(), MeshTopology.Triangles, 0);
			return fowMesh;
		}
	}

	private static readonly List<JobData>                              _pool       = new List<JobData>();

	private static readonly List<(JobHandle, JobData, ZonePresentation)>                     _inProgress = new List<(JobHandle, JobData, ZonePresentation)>();

	protected override void OnSetupInternals()
	{
		_marchingCubeOffsetsTable = MarchingCubeMesherJob.Data.GenOffsetsTable();
	}

	protected override void OnInstanceDestroy()
	{
		var count = _pool.Count;
		
		for (int i = 0; i < count; i++)
		{
			_pool[i].Dispose();
		}

		_pool.Clear();
		count = _inProgress.Count;

		for (int i = 0; i < count; i++)
		{
			var (jobHandle, jobData, block) = _inProgress[i];
			// Each job must finish before its lists are disposed, since it may still be writing
			// them.
			jobHandle.Complete();
			jobData.Dispose();
		}
		
		_inProgress.Clear();
		_marchingCubeOffsetsTable.Dispose();
	}

	private void Update()
	{
		// Backward iteration suits RemoveAtSwapBack: with five entries, removing index 2 moves
		// index 4 into slot 2, which was already checked.
		for (int i = _inProgress.Count - 1; i >= 0; i--)
		{
			if (UpdateInProgressMesherJob(_inProgress[i]))
			{
				_inProgress.RemoveAtSwapBack(i);
			}
		}
	}

	private static JobData GetJobData()
	{
		return _pool.Count == 0 ? new JobData() : _pool.PopLast();
	}

	private static bool UpdateInProgressMesherJob((JobHandle JobHandle, JobData JobData, ZonePresentation Block) jobSet)
	{
		var (jobHandle, jobData, block) = jobSet;
		if (jobHandle.IsCompleted)
		{
			// Complete is still called after IsCompleted so the job system releases its hold on
			// the lists before the main thread reads them.
			jobHandle.Complete();
			
			block.SetFogOfWarMesh(jobData);
			
			jobData.Reset();
			_pool.Add(jobData);
			
			return true;
		}
		return false;
	}

	public static JobHandle EnqueueCreateMesh(ZonePresentation block, NativeArray<ushort> fogOfWarMask, JobHandle dependsOn)
	{
		var jobData = GetJobData(); 
		JobHandle jobHandle;
		
		switch (Instance._mesher)
		{
			case MesherKind.MarchingCubes:
				jobHandle = MarchingCubeMesherJob.Create(_marchingCubeOffsetsTable, fogOfWarMask, jobData).Schedule(dependsOn);
				break;
			case MesherKind.Greedy:
				jobHandle = GreedyMesherJob.Create(fogOfWarMask, jobData).Schedule(dependsOn);
				
				break;
			default:
				throw new Exception($"unknown mesher kind {Instance._mesher}");
		}
		
		// The returned handle lets callers chain on the mesh job; the mesh itself is applied later
		// by Update.
		_inProgress.Add((jobHandle, jobData, block));
		
		return jobHandle;
	}
}
