/*
 * What the attack AI manager and the powerups ask of an attacker (a cop car's AttackAI or a
 * chopper's ChopperAI): spawn and respawn notices, the player's vehicle swap, when it may respawn
 * or be put away, and whether it is signalling an attack.
 */
using UnityEngine;

public interface IAttackAI
{
	bool IsSignallingAttack { get; }
	float TimeSignallingAttack { get; }

	void OnSpawned(int nAttackerNo, Transform tTarget);
	void OnRespawned();
	void OnPlayerVehicleSwap(GameObject oPlayer);

	bool IsWaitingToEngage(int nWaitingCount);
	bool IsReadyForRespawning(int nWaitingCount);
	bool IsReadyToBeDeactivated();
}
