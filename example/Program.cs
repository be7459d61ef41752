// The host's part: BepInEx creates the plug-in on a game object and Unity sends it Awake; the game
// then opens a session, players join, roles are given and the simulation runs.
using System;
using System.Linq;
using Fusion;
using HarmonyLib;
using LycansNewRoles;
using UnityEngine;
using static LycansNewRoles.PlayerCustom;

new GameObject().AddComponent<Plugin>();

Console.WriteLine($"{PluginInfo.PLUGIN_NAME} {PluginInfo.PLUGIN_VERSION}");
Console.WriteLine("Patched methods:");
foreach (var method in Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains(PluginInfo.PLUGIN_GUID)))
    Console.WriteLine($"  {method.DeclaringType?.Name}.{method.Name}");

var runner = new GameObject("Runner").AddComponent<NetworkRunner>();
GameManager game = GameManager.StartGame(runner);
string[] names = { "Alice", "Bob", "Carol", "Dave" };
string[] ids = { "76561190000000001", "76561198000000011", "76561198000000012", "76561198000000013" };
for (int i = 0; i < names.Length; i++)
    game.SpawnPlayer(PlayerRef.FromIndex(i), names[i], ids[i]);

PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(1)).PlayerController.Role = PlayerController.PlayerRole.Wolf;
PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(0)).GivePrimaryRolePower(PlayerPrimaryRolePower.Hunter);
PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(2)).GiveNewPrimaryRole(PlayerNewPrimaryRole.Spy);
PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(3)).GiveSecondaryRole(PlayerSecondaryRole.BothSprinter);
GameManager.State.ChangeState(GameState.EGameState.InGame);
for (int frame = 0; frame < 60; frame++)
{
    runner.Step();
    PlayerLoop.RunFrame(runner.DeltaTime);
}

Console.WriteLine($"Players after {runner.Tick} ticks:");
foreach (PlayerCustom player in PlayerCustomRegistry.AllPlayers)
{
    RoleDescription role = UpdateRoleUtility.GetFullRoleDescription(player.PlayerController, player, false);
    Console.WriteLine($"  {player.PlayerController.PlayerData.Username}: {role.Key} {GetPrimaryRolePowerString(player.PrimaryRolePower)} {GetSecondaryRoleString(player.SecondaryRole)} colour {ColorUtility.ToHtmlStringRGB(role.Color)}");
}

// The HUD of the local player (Alice): her role line, then as a possessed player, then kidnapped.
PlayerCustom alice = PlayerCustom.Local;
PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(2)).GiveNewPrimaryRole(PlayerNewPrimaryRole.Kidnapper);
void ShowHud(string state)
{
    game.gameUI.UpdateRole(alice.PlayerController.Role);
    Console.WriteLine($"HUD ({state}): {ShowRoleClass.TraverseRole.GetComponent<TMPro.TextMeshProUGUI>().text} | {ShowRoleClass.TraverseRoleText.text} colour {ColorUtility.ToHtmlStringRGB(ShowRoleClass.TraverseRoleText.color)}");
}
ShowHud("playing");
alice.Possessed = true;
ShowHud("possessed");
alice.Possessed = false;
alice.Kidnapped = true;
ShowHud("kidnapped");
alice.Kidnapped = false;

// Alice's role description, once she has used her secondary power: the seconds left on its cooldown.
alice.GiveSecondaryRole(PlayerSecondaryRole.BothInfected);
PlayerCustom.Rpc_Activate_Secondary_Role_Power_Without_Target(runner, alice.Index);
runner.Step(5 * 60);
PlayerLoop.RunFrame(runner.DeltaTime);
var description = Traverse.Create(game.gameUI).Field<UnityEngine.Localization.Components.LocalizeStringEvent>("roleDescription").Value;
Console.WriteLine($"Role description: {description.GetComponent<TMPro.TextMeshProUGUI>().text}");

// An effect on Dave: the downed effect for two seconds.
PlayerCustom dave = PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(3));
void ShowEffects(string when) =>
    Console.WriteLine($"Dave {when}: downed {(bool)dave.Downed}, effects [{string.Join(", ", dave.PlayerController.PlayerEffectManager.GetActiveEffects().Select(e => e.GetType().Name))}]");
ShowEffects("before");
PlayerCustom.ApplyEffectToPlayer(dave.PlayerController, GlobalManager.DownedEffectName, runner, 1f, 2f);
ShowEffects("after the effect");
runner.Step(2 * 60);
ShowEffects("two seconds later");

// Alice, standing at (40, 0, -20) and facing +x, throws a molotov; the fire it leaves burns whoever stands in it.
alice.PlayerController.transform.position = new Vector3(40, 0, -20);
alice.PlayerController.transform.forward = new Vector3(1, 0, 0);
var molotov = runner.Spawn(NetworkObjectService.Instance.GetNetworkObject(GlobalManager.ItemMolotovName)).GetComponent<Item>();
molotov.Rpc_ClaimItem(alice.Ref);
alice.PlayerController.Item.Use();
runner.Step(60);
var fire = UnityEngine.Object.FindObjectOfType<MolotovFire>();
Console.WriteLine($"The molotov broke at {fire.transform.position}");
PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(1)).PlayerController.transform.position = fire.transform.position + new Vector3(1, 0, 0);
PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(2)).PlayerController.transform.position = fire.transform.position + new Vector3(6, 0, 0);
runner.Step(60);
foreach (PlayerCustom player in PlayerCustomRegistry.AllPlayers)
    Console.WriteLine($"  {player.PlayerController.PlayerData.Username} at {Vector3.Distance(player.PlayerController.transform.position, fire.transform.position):F1} from the fire: burning {(bool)player.Burning}");

// The wolves win. Alice's ID is one of those the mod posts stats for: the session stats and the
// tournament points go to the stats server, here a replacement on this machine.
using (var statsServer = new StatsServer())
{
    Plugin.StatsServerAddress.Value = statsServer.Address;
    PlayerCustom.Rpc_End_Game(runner, PlayerCustomRegistry.GetPlayer(PlayerRef.FromIndex(1)).Index);
    for (int i = 0; i < 2 && statsServer.Received.TryTake(out string body, TimeSpan.FromSeconds(5)); i++)
        Console.WriteLine($"Stats server received: {body}");
}
