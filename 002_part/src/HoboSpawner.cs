/*
 * Keeps a fixed set of standing pedestrians, a map blip at each of their spawn points, and a set
 * of parked vehicles present in the world, recreating any that are missing on every script tick.
 * The spawned lists are index-aligned with the data lists: slot i of spawnedPeds and spawnedBlips
 * belongs to entry i of npcList, and slot i of spawnedVehicles belongs to entry i of vehicleList.
 * OnTick finds slots that are absent, null or whose entity no longer exists, then calls the
 * matching spawn method. The spawn methods load the model with a bounded wait. When the script is
 * aborted, every tracked entity that still exists is deleted.
 */
using System;
using System.Collections.Generic;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;

public class HoboSpawner : Script
{
    /// <summary>
    /// Name is used only as the label of the blip placed at Position.
    /// </summary>
    private struct NpcData
    {
        public Vector3 Position;
        public float Heading;
        public string Name;
        public PedHash Model;

        public NpcData(Vector3 pos, float heading, string name, PedHash model)
        {
            Position = pos;
            Heading = heading;
            Name = name;
            Model = model;
        }
    }

    private struct VehicleData
    {
        public Vector3 Position;
        public float Heading;
        public VehicleHash Model;

        public VehicleData(Vector3 pos, float heading, VehicleHash model)
        {
            Position = pos;
            Heading = heading;
            Model = model;
        }
    }
    
    /// <summary>
    /// A null entry marks a slot whose spawn has not succeeded yet; OnTick treats it like a missing
    /// entity.
    /// </summary>
    private List<Ped> spawnedPeds = new List<Ped>();
    private List<Blip> spawnedBlips = new List<Blip>();
    private List<Vehicle> spawnedVehicles = new List<Vehicle>();

    /// <summary>
    /// Each entry yields one ped and one blip at the same index, so reordering entries also
    /// reorders both spawned lists.
    /// </summary>
    private List<NpcData> npcList = new List<NpcData>
    {
        new NpcData(new Vector3(-293.5986f, -301.6782f, 10.0632f), 235.3577f, "CG Runners", (PedHash)1126998116),
        new NpcData(new Vector3(319.6761f, 180.6809f, 103.5865f), 246.6448f, "CG Runners", (PedHash)1813637474),
        new NpcData(new Vector3(526.7994f, -1654.857f, 29.3594f), 105.6324f, "CG Runners", unchecked((PedHash)(-1007618204))),
        new NpcData(new Vector3(1435.5227f, -1491.985f, 63.622f), 200.6591f, "The Craiglist Guy", (PedHash)539004493),
        new NpcData(new Vector3(-1225.841f, -1206.79f, 8.2673f), 236.7701f, "CG Runners", unchecked((PedHash)(-1791002229))),
        new NpcData(new Vector3(-3181.846f, 1245.0547f, 6.6882f), 13.5138f, "CG Runners", unchecked((PedHash)(-356333586))),
        new NpcData(new Vector3(279.6616f, 6782.5015f, 15.6965f), 15.8241f, "CG Runners", (PedHash)2097407511),
        new NpcData(new Vector3(1677.848f, 4884.4507f, 42.042f), 61.0343f, "CG Runners", unchecked((PedHash)(-573920724))),
        new NpcData(new Vector3(1980.4385f, 3057.8757f, 47.1903f), 319.1004f, "CG Runners", unchecked((PedHash)(-1955548155)))
    };

    /// <summary>
    /// Independent of npcList; its order alone sets the indices in spawnedVehicles.
    /// </summary>
    private List<VehicleData> vehicleList = new List<VehicleData>
    {
        new VehicleData(new Vector3(-3178.578f, 1246.4872f, 6.5181f), 91.8433f, (VehicleHash)699456151),
        new VehicleData(new Vector3(1433.2317f, -1495.012f, 62.618f), 341.4044f, unchecked((VehicleHash)(-769147461))),
        new VehicleData(new Vector3(1982.2759f, 3058.9116f, 46.5859f), 327.9777f, unchecked((VehicleHash)(-769147461))),
        new VehicleData(new Vector3(-1223.192f, -1213.749f, 6.9682f), 281.9932f, (VehicleHash)1644055914),
        new VehicleData(new Vector3(283.5744f, 6793.135f, 15.7175f), 179.1004f, (VehicleHash)1488164764)
    };

    /// <summary>
    /// OnTick runs on every script tick; OnAborted runs when the script is stopped.
    /// </summary>
    public HoboSpawner()
    {
        Tick += OnTick;
        Aborted += OnAborted;
    }

    private void OnTick(object sender, EventArgs e)
    {
        for (int i = 0; i < npcList.Count; i++)
        {
            // Count <= i is tested first so the indexer is never reached out of range. A ped
            // removed by the game or the player fails Exists and is respawned.
            if (spawnedPeds.Count <= i || spawnedPeds[i] == null || !spawnedPeds[i].Exists())
                SpawnNpc(i);

            // Blips are checked separately from peds, so a blip stays at the spawn point even
            // while its ped is missing.
            if (spawnedBlips.Count <= i || spawnedBlips[i] == null || !spawnedBlips[i].Exists())
                CreateBlip(i);
        }

        for (int i = 0; i < vehicleList.Count; i++)
        {
            if (spawnedVehicles.Count <= i || spawnedVehicles[i] == null || !spawnedVehicles[i].Exists())
                SpawnVehicle(i);
        }
    }

    private void SpawnNpc(int index)
    {
        NpcData data = npcList[index];
        Model model = new Model(data.Model);

        if (!model.IsLoaded)
            model.Request(1000);

        // The wait is capped at 2000 ms of game time. For example, starting at GameTime 50000, the
        // loop ends by 52000. Script.Wait(10) yields so the game keeps running meanwhile. If the
        // model is still not loaded, nothing spawns and the slot is retried on a later tick.
        int waitTime = Game.GameTime + 2000;
        while (!model.IsLoaded && Game.GameTime < waitTime)
            Script.Wait(10);

        if (model.IsLoaded)
        {
            Ped ped = World.CreatePed(model, data.Position, data.Heading);
            if (ped != null)
            {
                // Persistence keeps the game from cleaning the ped up. StandStill(-1) holds it in
                // place with no time limit.
                ped.BlockPermanentEvents = true;
                ped.IsPersistent = true;
                ped.Task.StandStill(-1);

                // Overwrite the slot when it exists, otherwise append. Earlier slots whose spawn
                // failed are filled with null first, so the append lands at index and those
                // slots are retried on a later tick.
                while (spawnedPeds.Count < index) spawnedPeds.Add(null);
                if (spawnedPeds.Count > index)
                    spawnedPeds[index] = ped;
                else
                    spawnedPeds.Add(ped);
            }
        }

        // Runs whether or not the spawn succeeded, releasing this script's hold on the model.
        model.MarkAsNoLongerNeeded();
    }

    private void SpawnVehicle(int index)
    {
        VehicleData data = vehicleList[index];
        Model model = new Model(data.Model);

        if (!model.IsLoaded)
            model.Request(1000);

        int waitTime = Game.GameTime + 2000;
        while (!model.IsLoaded && Game.GameTime < waitTime)
            Script.Wait(10);

        if (model.IsLoaded)
        {
            Vehicle veh = World.CreateVehicle(model, data.Position, data.Heading);
            if (veh != null)
            {
                // Persistence keeps the parked vehicle from being despawned by the game.
                veh.IsPersistent = true;

                while (spawnedVehicles.Count < index) spawnedVehicles.Add(null);
                // Uses the same fill-or-append scheme as SpawnNpc, so the vehicle lands at slot
                // index.
                if (spawnedVehicles.Count > index)
                    spawnedVehicles[index] = veh;
                else
                    spawnedVehicles.Add(veh);
            }
        }

        model.MarkAsNoLongerNeeded();
    }

    private void CreateBlip(int index)
    {
        NpcData data = npcList[index];
        Blip blip = World.CreateBlip(data.Position);

        if (blip != null)
        {
            blip.Sprite = (BlipSprite)478;
            blip.Color = (BlipColor)83;
            blip.Name = data.Name;
            // A non-short-range blip stays visible on the map at any distance.
            blip.IsShortRange = false;
            blip.Scale = 0.8f;

            // Overwrites an existing slot or appends a new one.
            if (spawnedBlips.Count > index)
                spawnedBlips[index] = blip;
            else
                spawnedBlips.Add(blip);
        }
    }

    /// <summary>
    /// Null slots and entities that have already vanished are skipped, so only live tracked
    /// entities are deleted.
    /// </summary>
    private void OnAborted(object sender, EventArgs e)
    {
        foreach (Ped ped in spawnedPeds)
            if (ped != null && ped.Exists()) ped.Delete();

        foreach (Blip blip in spawnedBlips)
            if (blip != null && blip.Exists()) blip.Delete();

        foreach (Vehicle v in spawnedVehicles)
            if (v != null && v.Exists()) v.Delete();
    }
}
