/*
 * Holds an editable array of attack data entries, empty by default.
 */
using System;

namespace Quantum
{
	[Serializable]
	public class AttackDatasPool : AssetObject
	{
		public AttackData[] AttackDatas = new AttackData[0];
	}
}
