/*
 * Runs the play phase of a level. On entry it saves the level, points the camera at the active
 * play model and starts a coroutine that builds physics over three fixed-update steps: level body,
 * then warmed and joined anchors and blocks, then started simulation and spawned play models.
 * Update polls the play models; a failure, or a failure report from a block, ends the level as
 * lost, and all models finished completes it with a star score from block stress. Stop returns to
 * building and Continue exits, and both tear physics down first. Anchors and Blocks are static,
 * shared by all instances, refilled on start and cleared on stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Box2D;
using Assets.Scripts.Common;
using Assets.Scripts.Interface;
using Assets.Scripts.Model;
using UnityEngine;
using Point = GameModel.Point;

namespace Assets.Scripts.Runtime
{
  public class PlayGameState : GameState, ICameraPosition, IFailListener
  {
    private readonly LevelModel level;
    private readonly List<LevelPlayModel> playModels = new List<LevelPlayModel>();
    private readonly List<GameObject> combinedObjects = new List<GameObject>();
    /// <summary>
    /// Static, so contents outlive an instance; StartPhysicsCoro clears before refilling, and
    /// CompleteLevel reads Blocks for stress flags.
    /// </summary>
    private static readonly List<Anchor> Anchors = new List<Anchor>();
    private static readonly List<Block> Blocks = new List<Block>();
    /// <summary>
    /// Handle from F.CreateBody that owns the level fixtures; StopPhysics passes it to
    /// F.DestroyBody.
    /// </summary>
    private long levelBody;
    /// <summary>
    /// Once either flag is set, Update stops polling, later failure reports are ignored, and
    /// EnableInformation picks win or lose layout from them.
    /// </summary>
    private bool levelFailed;
    private bool levelCompleted;
    /// <summary>
    /// One to three after completion; stays zero on failure, which hides every star slot.
    /// </summary>
    private int levelStars;
    /// <summary>
    /// Set only at the end of StartPhysicsCoro; until then playModels is empty, and an empty list
    /// would count as all finished in Update.
    /// </summary>
    private bool physicsStarted;
    /// <summary>
    /// Read by LoseInformationCoro to stop animating a panel after this state is torn down.
    /// </summary>
    private bool destroyed;
    /// <summary>
    /// Kept so Destroy can stop the lose animation mid-run.
    /// </summary>
    private IEnumerator loseInformationCoro;


    public PlayGameState(MainModel model) : base(model)
    {
      // Captured once; later changes to model.CurrentLevel do not affect this state.
      level = model.CurrentLevel;
    }

    public override void PostInitialize()
    {
      level.SaveToDatabase(Persistence.Database);
      Persistence.SaveDatabase();

      // The follow state asks this object for positions through ICameraPosition (GetPosition and
      // UpdateEnabled below).
      model.SetCameraState(new WaitForFinishCameraState(model, new CameraFollowState(model, this)));

      // The coroutine runs up to its first yield immediately, so ignoreEvents is already true when
      // this call returns, blocking Stop and Escape until physics starts.
      model.StartCoroutine(StartPhysicsCoro());

      menu.HideAll();
      menu.PlayMenu.Panel.SetActive(true);
      menu.PlayMenu.InformationRoot.SetActive(false);
      // Continue stays hidden until CompleteLevel shows it, so it can only be used after a win.
      menu.PlayMenu.ButtonContinue.SetActive(false);

      // Plain assignment replaces any earlier handler; Destroy sets both back to null.
      UIEventListener.Get(menu.PlayMenu.ButtonStop).onClick = OnStopClicked;
      UIEventListener.Get(menu.PlayMenu.ButtonContinue).onClick = OnContinueClicked;
      TutorialController.EndTutorial(level);
    }

    public override void Update(float deltaTime)
    {
      // Escape takes the stop path even after a win or loss, since it is checked before the
      // finished flags.
      if (!ignoreEvents && Input.GetKeyDown(KeyCode.Escape))
      {
        OnStopClicked(null);
        return;
      }

      if (levelFailed || levelCompleted)
      {
        return;
      }

      if (!physicsStarted)
      {
        return;
      }


      // Starts true and is ANDed per model; finished flags true and false give false, so
      // completion waits for every model.
      bool allModelsFinished = true;

      for (int i = 0; i < playModels.Count; i++)
      {
        LevelPlayModel playModel = playModels[i];
        allModelsFinished &= playModel.Finished;

        if (!playModel.Failed)
        {
          continue;
        }

        // The first failed model ends polling at once, so failure wins over completion in the same
        // frame.
        ProcessFailedLevel();
        return;
      }

      if (allModelsFinished)
      {
        CompleteLevel();
      }
    }

    private void CompleteLevel()
    {
      levelCompleted = true;

      // Each hard-stressed block costs one point, each light-stressed block a quarter, floored at
      // 1 per step, then rounded up. One hard and two light: 3, 2, 1.75, 1.5, so 2 stars; a single
      // light stress gives 2.75, still 3 stars.
      float allLoadsScore = 3;

      for (int i = 0; i < Blocks.Count; i++)
      {
        Block block = Blocks[i];
        if (block.HardStressRegistered)
        {
          allLoadsScore = Mathf.Max(1, allLoadsScore - 1);
        }
        else if (block.LightStressRegistered)
        {
          allLoadsScore = Mathf.Max(1, allLoadsScore - 0.25f);
        }
      }

      levelStars = Mathf.CeilToInt(allLoadsScore);

      // The unlocked id only ever rises, so replaying an earlier level never lowers it.
      Persistence.Database.Player.LevelIdUnlocked = Mathf.Max(Persistence.Database.Player.LevelIdUnlocked, level.Id);
      int stars;
      // The stored star count keeps the best result; a worse replay leaves it unchanged.
      if (!Persistence.Database.World.MapStars.TryGetValue(level.Id, out stars))
      {
        Persistence.Database.World.MapStars.Add(level.Id, levelStars);
      }
      else
      {
        Persistence.Database.World.MapStars[level.Id] = Mathf.Max(stars, levelStars);
      }

      Persistence.SaveDatabase();
      menu.PlayMenu.ButtonContinue.SetActive(true);
      EnableInformation(Localization.Get("Level Completed"));
      ProcessDebug(levelStars);
    }

    public override void Destroy()
    {
      UIEventListener.Get(menu.PlayMenu.ButtonStop).onClick = null;
      UIEventListener.Get(menu.PlayMenu.ButtonContinue).onClick = null;

      destroyed = true;

      // The coroutine exists only after a loss; the tween is also disabled so a hidden panel does
      // not keep moving.
      if (loseInformationCoro != null)
      {
        MainModel.Instance.StopCoroutine(loseInformationCoro);
      }

      if (model.Menu.PlayMenu.InformationRoot.GetComponent<TweenPosition>())
      {
        model.Menu.PlayMenu.InformationRoot.GetComponent<TweenPosition>().enabled = false;
      }

      model.Menu.PlayMenu.InformationRoot.SetActive(false);
    }

    private void OnStopClicked(GameObject go)
    {
      // Repeated clicks or Escape after the first would otherwise start a second state change.
      if (ignoreEvents)
      {
        return;
      }
 
      Sounds.StopSounds();
      StopPhysics();
      ignoreEvents = true;
      model.SetGameState(new BuildGameState(model));
    }

    private void OnContinueClicked(GameObject go)
    {
      if (ignoreEvents)
      {
        return;
      }

      Sounds.StopSounds();
      StopPhysics();
      ignoreEvents = true;
      // Called with both the level index and id before leaving for the exit state.
      model.AdSupport.TryEnableForLevel(level.Index, level.Id);
      model.SetGameState(new ExitGameState(model));
    }

    private IEnumerator StartPhysicsCoro()
    {
      ignoreEvents = true;

      // Cleared first because the static lists may still hold entries from an earlier play.
      Anchors.Clear();
      Blocks.Clear();
      foreach (KeyValuePair<Point, AnchorGameModel> pair in level.MapAnchors)
      {
        Anchors.Add(pair.Value.Anchor);
      }
      foreach (Anchor item in level.StaticAnchors)
      {
        Anchors.Add(item);
      }
      // Sorting by X, then Y, fixes the order in which anchors are warmed, joined and started,
      // regardless of dictionary enumeration order.
      Anchors.Sort((a1, a2) => a1.Location.X == a2.Location.X
                                 ? a1.Location.Y.CompareTo(a2.Location.Y)
                                 : a1.Location.X.CompareTo(a2.Location.X));

      // A block may be listed under more than one point; taking only the entry keyed by its start
      // point adds a block found under both of its ends once.
      foreach (KeyValuePair<Point, Dictionary<Point, Block>> mapFrom in level.MapAdjacentBlocks)
      {
        foreach (KeyValuePair<Point, Block> pair in mapFrom.Value)
        {
          Block block = pair.Value;
          if (block.StartPoint == mapFrom.Key)
          {
            Blocks.Add(block);
          }
        }
      }
      // Orders blocks by start point (X then Y), breaking ties by end point the same way.
      Blocks.Sort((b1, b2) => b1.StartPoint == b2.StartPoint
                                ? b1.EndPoint.X == b2.EndPoint.X
                                    ? b1.EndPoint.Y.CompareTo(b2.EndPoint.Y)
                                    : b1.EndPoint.X.CompareTo(b2.EndPoint.X)
                                : b1.StartPoint.X == b2.StartPoint.X
                                    ? b1.StartPoint.Y.CompareTo(b2.StartPoint.Y)
                                    : b1.StartPoint.X.CompareTo(b2.StartPoint.X));

      // The total of the level's block counts must equal the collected blocks; a mismatch is only
      // logged and play continues.
      int levelCount = 0;
      foreach (KeyValuePair<GameModel.BlockType, int> pair in level.BlockCount)
      {
        levelCount += pair.Value;
      }
      if (Blocks.Count != levelCount)
      {
        Debug.LogError("Not all blocks have been enabled");
      }

      // Body creation, warming and starting each happen after a separate fixed update.
      yield return new WaitForFixedUpdate();
      CreateWorldPhysics();
      yield return new WaitForFixedUpdate();
      WarmPhysics();
      yield return new WaitForFixedUpdate();
      StartPhysics();
      ignoreEvents = false;
      physicsStarted = true;
    }

    private void CreateWorldPhysics()
    {
      // One body at the origin with zero rotation collects the fixtures of every qualifying level
      // shape.
      levelBody = F.CreateBody(true, false);
      F.SetTransform(levelBody, 0, 0, 0);
      foreach (Shape shape in level.GetComponentsInChildren<Shape>())
      {
        // Shifting 1 by the layer index gives its mask bit, for example layer 8 gives 256; only
        // shapes whose layer bit is in the level physics mask get fixtures.
        if ((1 << shape.gameObject.layer & Constants.LayerLevelPhysicsMask) != 0)
        {
          shape.CreateFixtures(levelBody);
        }
      }
      GC.Collect();
    }

    private void StopPhysics()
    {
      // Order: stop anchors and blocks, clear the shared lists, destroy the level body, remove
      // play model copies, then disable F.
      foreach (Anchor anchor in Anchors)
      {
        anchor.StopSimulation();
      }
      Anchors.Clear();
      foreach (Block block in Blocks)
      {
        block.StopSimulation();
      }
      Blocks.Clear();
      F.DestroyBody(levelBody);

      foreach (LevelPlayModel playModel in playModels)
      {
        // DestroyImmediate removes the copies before the next state is built in the same frame.
        UnityEngine.Object.DestroyImmediate(playModel.gameObject);
      }
      playModels.Clear();
      F.Enable(false);
      F.Report();
    }

    /// <summary>
    /// Groups the mesh filters of every block and anchor in the scene by material and sorting key,
    /// then builds one skinned renderer per group from its instances.
    /// </summary>
    private void CreateSkinnedMesh()
    {
      var combine = new Dictionary<MaterialKey, List<MeshCombineUtility.MeshInstance>>();
      foreach (Block block in UnityEngine.Object.FindObjectsOfType<Block>())
      {
        foreach (MeshFilter meshFilter in block.GetMeshFilters())
        {
          SkinMeshFilter(meshFilter, combine);
        }
      }
      foreach (Anchor anchor in UnityEngine.Object.FindObjectsOfType<Anchor>())
      {
        foreach (MeshFilter meshFilter in anchor.GetMeshFilters())
        {
          SkinMeshFilter(meshFilter, combine);
        }
      }

      foreach (KeyValuePair<MaterialKey, List<MeshCombineUtility.MeshInstance>> t in combine)
      {
        List<MeshCombineUtility.MeshInstance> v = t.Value;
        MeshCombineUtility.MeshInstance[] combineInstances = v.ToArray();
        var newObj = new GameObject("Combined Skinned Mesh");
        combinedObjects.Add(newObj);
        newObj.transform.parent = null;
        var r = newObj.AddComponent<SkinnedMeshRenderer>();
        // Bone1 binds each vertex to a single bone, matching one source transform per combined
        // piece.
        r.quality = SkinQuality.Bone1;
        r.sharedMesh = MeshCombineUtility.CombineSprites(combineInstances, r, newObj.transform);
        r.sharedMaterials = t.Key.Materials;
        r.enabled = true;
        r.sortingLayerID = t.Key.SortingLayer;
        r.sortingOrder = t.Key.SortingOrder;
      }
      GC.Collect();
    }

    private static void SkinMeshFilter(MeshFilter meshFilter,
      Dictionary<MaterialKey, List<MeshCombineUtility.MeshInstance>> materialToMesh)
    {
      // Records the filter's transform and world matrix for sub-mesh 0 only, files it under its
      // renderer's materials and sorting values, and hides the original renderer.
      var instance = new MeshCombineUtility.MeshInstance();
      instance.objectTransform = meshFilter.transform;
      instance.mesh = meshFilter.sharedMesh;
      instance.subMeshIndex = 0;
      instance.transform = meshFilter.transform.localToWorldMatrix;
      List<MeshCombineUtility.MeshInstance> combineInstanceArrays;
      Renderer renderer = meshFilter.renderer;
      var key = new MaterialKey(renderer.sharedMaterials, renderer.sortingLayerID, renderer.sortingOrder);
      if (!materialToMesh.TryGetValue(key, out combineInstanceArrays))
      {
        materialToMesh.Add(key, combineInstanceArrays = new List<MeshCombineUtility.MeshInstance>());
      }
      combineInstanceArrays.Add(instance);
      renderer.enabled = false;
    }

    /// <summary>
    /// Destroys the combined objects and turns the original renderers of blocks and anchors back
    /// on.
    /// </summary>
    private void ClearSkinnedMesh()
    {
      foreach (GameObject combinedObject in combinedObjects)
      {
        UnityEngine.Object.Destroy(combinedObject);
      }
      foreach (Block block in UnityEngine.Object.FindObjectsOfType<Block>())
      {
        foreach (MeshFilter meshFilter in block.GetMeshFilters())
        {
          meshFilter.renderer.enabled = true;
        }
      }
      foreach (Anchor anchor in UnityEngine.Object.FindObjectsOfType<Anchor>())
      {
        foreach (MeshFilter meshFilter in anchor.GetMeshFilters())
        {
          meshFilter.renderer.enabled = true;
        }
      }
    }

    private void WarmPhysics()
    {
      // Reset before warming so each play starts from the same offset.
      LevelPlayModel.SortOffset = 0;
      foreach (Anchor anchor in Anchors)
      {
        anchor.WarmSimulation();
      }
      foreach (Block block in Blocks)
      {
        block.WarmSimulation();
      }
      // Joining runs after every anchor and block is warmed, so each block exists in simulation
      // before an anchor attaches to it.
      foreach (Anchor anchor in Anchors)
      {
        JoinAnchor(anchor.Location, anchor);
      }
    }

    private void StartPhysics()
    {
      foreach (Anchor anchor in Anchors)
      {
        anchor.StartSimulation();
      }
 
      foreach (Block block in Blocks)
      {
        block.StartSimulation(this);
      }

      foreach (LevelPlayModel playModel in level.PlayModels)
      {
        // Copies of the level's play models are spawned at the origin; the copies are polled and
        // destroyed, the level's own models are left untouched.
        playModels.Add((LevelPlayModel) UnityEngine.Object.Instantiate(playModel, Vector3.zero, Quaternion.identity));
      }

      F.Enable(true);
    }

    private void JoinAnchor(Point position, Anchor anchor)
    {
      Dictionary<Point, Block> blocks;
      // Anchors with no adjacent blocks have nothing to join.
      if (!level.MapAdjacentBlocks.TryGetValue(position, out blocks))
      {
        return;
      }
      foreach (KeyValuePair<Point, Block> pair in blocks)
      {
        pair.Value.JoinAnchor(anchor);
      }
    }

    /// <summary>
    /// Entry point for blocks started with this state as their fail listener; it takes the same
    /// path as a failed play model.
    /// </summary>
    public void ReportFailure(Vector3 pos)
    {
      if (levelCompleted || levelFailed)
      {
        return;
      }
      ProcessFailedLevel();
    }

    private void ProcessFailedLevel()
    {
      // Makes failure handling run once, whether reached from polling or a block report.
      if (levelCompleted || levelFailed)
      {
        return;
      }
      levelFailed = true;
      EnableInformation(Localization.Get("Level Failed"));
      ProcessDebug(0);
    }

    private void EnableInformation(string text)
    {
      bool win = levelCompleted && !levelFailed;
      PlayMenuBinding binding = menu.PlayMenu;

      binding.InformationRoot.SetActive(true);
      binding.StarsRoot.SetActive(win);
      binding.LabelInformation.text = text;
      binding.SpriteInformationBackground.height = win ? binding.WinHeight : binding.LoseHeight;
      // Three star slots, shown while the index is below levelStars; 2 stars shows the first two.
      for (int i = 0; i < 3; i++)
      {
        binding.Stars[i].SetActive(i < levelStars);
      }

      if (win)
      {
        binding.InformationRoot.transform.localPosition = Vector3.zero;
        // The win panel slides from zero to the top anchor, shifted by half the height difference
        // between lose and win layouts.
        TweenPosition.Begin(binding.InformationRoot, 1, binding.InformationPositionTop.localPosition + new Vector3(0, (binding.LoseHeight - binding.WinHeight) / 2f));
      }
      else
      {
        loseInformationCoro = LoseInformationCoro();
        // The lose panel starts one LoseHeight above the top anchor, so the coroutine can slide it
        // into view.
        binding.InformationRoot.transform.localPosition = binding.InformationPositionTop.localPosition + new Vector3(0, binding.LoseHeight);
        MainModel.Instance.StartCoroutine(loseInformationCoro);
      }
    }

    private IEnumerator LoseInformationCoro()
    {
      // Lose sequence: wait, slide to the top anchor over one second, hold, slide back up, then
      // hide.
      yield return new WaitForSeconds(1.5f);
      PlayMenuBinding playMenu = menu.PlayMenu;
      TweenPosition.Begin(playMenu.InformationRoot, 1, playMenu.InformationPositionTop.localPosition);
      yield return new WaitForSeconds(1.5f);

      // After each wait, stops if the menu object is gone, this state was destroyed or the panel
      // was hidden elsewhere.
      if (!playMenu || destroyed || !playMenu.InformationRoot.activeInHierarchy)
      {
        yield break;
      }

      TweenPosition.Begin(playMenu.InformationRoot, 1, playMenu.InformationPositionTop.localPosition + new Vector3(0, playMenu.LoseHeight));
      yield return new WaitForSeconds(1);

      if (!playMenu || destroyed || !playMenu.InformationRoot.activeInHierarchy)
      {
        yield break;
      }
      playMenu.InformationRoot.SetActive(false);
    }

    /// <summary>
    /// True only when exactly one play model is started and neither finished nor failed; none or
    /// two active give false.
    /// </summary>
    public bool UpdateEnabled
    {
      get
      {
        int count = 0;
        for (int i = 0; i < playModels.Count; i++)
        {
          LevelPlayModel playModel = playModels[i];
          if (playModel.Started && !playModel.Finished && !playModel.Failed)
          {
            count++;
          }
        }
        return count == 1;
      }
    }

    /// <summary>
    /// Returns the camera position of the first active play model, or a fixed default when none is
    /// active.
    /// </summary>
    public Vector3 GetPosition()
    {
      for (int i = 0; i < playModels.Count; i++)
      {
        LevelPlayModel playModel = playModels[i];
        if (!playModel.Started || playModel.Finished || playModel.Failed)
        {
          continue;
        }
        return playModel.GetCameraPosition();
      }
      return new Vector3(0, 6.4f, -10);
    }

    private void ProcessDebug(int stars)
    {
    }
  }
}
