namespace LycansNewRoles
{
    /// <summary>The pitch of a player's voice: deeper as a wolf, higher while tiny.</summary>
    public static class VoiceChanges
    {
        public static float GetVoicePitch(PlayerController playerController, PlayerCustom player) =>
            player.Tiny ? 1.5f : playerController.IsWolf ? 0.8f : 1f;
    }
}
