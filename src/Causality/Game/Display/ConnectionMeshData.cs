/*
 * Serializable record pairing a connection mesh with a hash, rotation and flip flags.
 */
using UnityEngine;
using System;

namespace Causality.Game.Display
{
	[System.Serializable]
	public class ConnectionMeshData
	{
		public int hash;
		public Mesh mesh;
		public int rotation;
		public bool flipZ;
		public bool flipU;
		
		public ConnectionMeshData()
		{
			
		}
	}
}
