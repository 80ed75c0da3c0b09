using Engine;

namespace Game
{
	/// <summary>
	/// Values follow declaration order from 0, so Invalid is the default value.
	/// </summary>
	internal enum CombatOrder{
		Invalid,
		Retreat,
		Investigate,
		Exit,
		Follow,
		FollowMonster,
		ContinueToInvestigate,
		Continue,
		WinContinue,
		Press,
		MaxFastTime,
		TakePhoto,
		Attack,
		Purchase,
		Cancel,
		Sleep,
		Therapy,
		Hospital,
		Laboratory,
		Help,
		Read,
		Train,
	}
	/// <summary>
	/// Max follows the real rooms, so its value equals their count.
	/// </summary>
	internal enum RoomId{
		Main,
		Map,
		Files,
		Adventure,
		Cabinet,
		LabDevice,
		Max,
		// The street; no room of its own, so it stays past Max.
		Outside,
	}
}
