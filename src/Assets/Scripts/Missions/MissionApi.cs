// The mission classes (Mission.cs, Mission_*.cs) are the MissionApi namespace the mission dialogs name
// (`using MissionApi;`, MissionApi.Mission, MissionApi.CollectSymbolsMission); the rest of the game uses them unqualified.
global using MissionApi;
