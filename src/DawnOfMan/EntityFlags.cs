/*
 * Bit flags describing entities: 53 single-bit values, from Food at bit 0 to Durable at bit 52,
 * held in a long so any of them combine with bitwise OR.
 */
using System;

namespace DawnOfMan
{
	[Flags]
	public enum EntityFlags : long
	{
		None = 0L,
		Food = 1L,
		Drink = 2L,
		Tool = 4L,
		Material = 8L,
		Clothing = 16L,
		Cookable = 32L,
		Edible = 64L,
		RawEdible = 128L,
		Restplace = 256L,
		Storage = 512L,
		FakeDoors = 1024L,
		Fireplace = 2048L,
		Circular = 4096L,
		Mine = 8192L,
		Well = 16384L,
		Shelter = 32768L,
		EnableContinousRecipes = 65536L,
		Wall = 131072L,
		Gate = 262144L,
		Watchtower = 524288L,
		Unbuildable = 1048576L,
		NoCollision = 2097152L,
		MultiMesh = 4194304L,
		Bridge = 8388608L,
		HemisphereCollision = 16777216L,
		RemoveConstructionResources = 33554432L,
		WaterPlacement = 67108864L,
		CraftingAnimation = 134217728L,
		VisibleStorage = 268435456L,
		EraTech = 536870912L,
		Commensal = 1073741824L,
		ZealousOfYoung = 2147483648L,
		/// <summary>
		/// First value needing more than 32 bits: 4294967296 is 2 to the power 32.
		/// </summary>
		AttackWhenHungry = 4294967296L,
		Defender = 8589934592L,
		Draught = 17179869184L,
		Domestic = 34359738368L,
		LargeParticles = 68719476736L,
		Retaliates = 137438953472L,
		HerbivoreEdible = 274877906944L,
		Untradeable = 549755813888L,
		Heavy = 1099511627776L,
		VeryHeavy = 2199023255552L,
		Alcoholic = 4398046511104L,
		PullWithRope = 8796093022208L,
		PulledByAnimal = 17592186044416L,
		NoHelp = 35184372088832L,
		IgnoreLimits = 70368744177664L,
		ConfirmResearch = 140737488355328L,
		SnapPartsToFloor = 281474976710656L,
		EmergencyFoodSource = 562949953421312L,
		ContinousByDefault = 1125899906842624L,
		OveheadAnimation = 2251799813685248L,
		Durable = 4503599627370496L
	}
}
