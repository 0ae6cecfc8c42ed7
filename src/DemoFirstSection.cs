using UnityEngine;

/// <summary>
/// Special condition for the first section used to display boss
/// </summary>
public class DemoFirstSection : GameSection {
    public Transform cameraTarget;
    public LevelBlock firstBlock;

    public override void OnSectionEnter(GameSection section) {
        base.OnSectionEnter(section);

        // The intro runs only when the section's first block is firstBlock: input is cut off, the
        // player is hidden, and the camera is moved to cameraTarget. No code shown here undoes
        // this.
        if (levelBlocks.Count > 0 && levelBlocks[0] == firstBlock) {
            // disable input
            InputMgr.Instance.EnableInput(GameLogicMgr.Instance.playerController, false);

            // diable nude player
            GameLogicMgr.Instance.playerController.GetGO().SetActive(false);

            // change camera rule: stop following player and focus on camera target
            CameraControllerNew.Instance.EnableFollowPlayer(false);
            CameraControllerNew.Instance.SetTargetTrans(cameraTarget);
        }
    }
}
