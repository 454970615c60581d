/*
 * Declares a subclass of GameSystem_LinkMatch that adds no members.
 */
using UnityEngine;

public class Dummy_LinkMatch : GameSystem_LinkMatch {}
