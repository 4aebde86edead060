/*
 * Simulates a 2D body of water as a row of spring nodes whose heights drive both a mesh strip and
 * a surface LineRenderer. Each physics step scans GameMaster's physics objects and splashes the
 * node under any moving object crossing the surface. It tracks submerged objects in
 * objectsInWater, with a parallel waterTimers list for movement sounds, then integrates the
 * springs, spreads waves with Propagate and rewrites the vertices. DrainWater and FillWater run
 * one ChangeLevel coroutine at a time, sliding the surface while the bottom stays put in world
 * space.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WaterPhysics : MonoBehaviour, ITriggerable {
    [SerializeField] private string sortingLayer;
    [SerializeField] private int sortingOrder;

    [SerializeField] private float width;
    [SerializeField] private float height;

    [SerializeField] private float lineWidth;
    [SerializeField] private Color waterColor;
    [SerializeField] private Color surfaceColor;

    [SerializeField] private AudioClip splash;
    [SerializeField] private float waterVolume = 0.4f;
    [SerializeField] private float splashVolume = 0.6f;
    [SerializeField] private float waterSoundDelay = 0.75f;
    [SerializeField] private List<AudioClip> waterMovement;

    [SerializeField] private float changeLevelSpeed = 2f;
    
    private int edgeCount;
    private int nodeCount;
    private float left;
    private float bottom;
    private float rippleRange = 0.025f;
    private float springConstant = 0.05f;
    private float damping = 0.1f;
    private float spread = 0.01f;
    /// <summary>
    /// These four arrays are indexed by node and sized nodeCount by GenerateCoords.
    /// </summary>
    private float[] xPositions;
    private float[] yPositions;
    private float[] velocities;
    private float[] accelerations;
    private Mesh mesh;
    private MeshRenderer rend;
    private LineRenderer surfaceLine;
    private Coroutine activeCo;
    /// <summary>
    /// objectsInWater and waterTimers are parallel: index i of one belongs to index i of the other,
    /// so entries are added and removed together.
    /// </summary>
    private List<PhysicsBase> objectsInWater = new List<PhysicsBase>();
    private List<float> waterTimers = new List<float>();
    private float splashInterval = 0.1f;

    private void Start() {
        // The mesh is centred on the object, with the surface at local y 0 and the bottom at
        // -height.
        SpawnWater(-width / 2f, width, -height);
    }

    private void OnDisable() {
        // Walks backwards because each removal shrinks the list, keeping the lower indices valid.
        // No splash plays here.
        for (int i = objectsInWater.Count - 1; i >= 0; i--) {
            RemoveFromWater(i, false);
        }
    }

    private void SpawnWater(float l, float w, float b) {
        left = l;
        width = w;
        bottom = b;

        // Five edges per unit of rounded width. Width 4 gives 20 edges and 21 nodes spaced 0.2
        // apart.
        edgeCount = Mathf.RoundToInt(width) * 5;
        nodeCount = edgeCount + 1;

        // rend must be fetched before GenerateLine, which copies its material, and coordinates
        // must exist before GenerateMesh reads them.
        rend = GetComponent<MeshRenderer>();
        GenerateLine();
        GenerateCoords();
        GenerateMesh();

        GetComponent<MeshFilter>().mesh = mesh;

        rend.sortingLayerName = sortingLayer;
        rend.sortingOrder = sortingOrder;
        rend.material.color = waterColor;
    }

    private void GenerateLine() {
        surfaceLine = gameObject.AddComponent<LineRenderer>();
        surfaceLine.positionCount = nodeCount;
        surfaceLine.startWidth = lineWidth;
        surfaceLine.endWidth = lineWidth;
        surfaceLine.startColor = surfaceColor;
        surfaceLine.endColor = surfaceColor;
        surfaceLine.material = rend.sharedMaterial;
        surfaceLine.sortingLayerName = sortingLayer;
        // Drawn one sorting order above the mesh so the line sits on top of the water.
        surfaceLine.sortingOrder = sortingOrder + 1;
    }

    private void GenerateCoords() {
        xPositions = new float[nodeCount];
        yPositions = new float[nodeCount];
        velocities = new float[nodeCount];
        accelerations = new float[nodeCount];
        for (int i = 0; i < nodeCount; i++) {
            yPositions[i] = 0;
            xPositions[i] = left + width * i / edgeCount;
            accelerations[i] = 0;
            velocities[i] = 0;
            // The line uses world positions, hence adding transform.position, while mesh vertices
            // stay local.
            surfaceLine.SetPosition(i, new Vector3(xPositions[i], yPositions[i]) + transform.position);
        }
    }

    private void GenerateMesh() {
        mesh = new Mesh();
        Vector3[] vertices = new Vector3[nodeCount * 2];
        List<int> triangles = new List<int>();
        Vector2[] uv = new Vector2[nodeCount * 2];

        for (int i = 0; i < nodeCount; i++) {
            // Top vertices run left to right at 0..n-1. Bottom vertices run right to left at
            // n..2n-1, so node i's bottom vertex is 2n-1-i.
            int bottomRight = nodeCount * 2 - 1 - i;
            vertices[i] = new Vector3(xPositions[i], yPositions[i]);
            // U alternates 1, 0 between nodes, so the texture mirrors across each edge.
            uv[i] = new Vector2(i % 2 == 1 ? 0 : 1, 1);
    
            vertices[bottomRight] = new Vector3(xPositions[i], bottom);
            uv[bottomRight] = new Vector2(i % 2 == 1 ? 0 : 1, 0);

            if (i < edgeCount) {
                triangles.Add(i);
                triangles.Add(i + 1);
                // Each pair of edges fans from the bottom vertex under even nodes, leaving bottom
                // vertices under odd nodes unused, which lie on the straight bottom line anyway.
                // With 2 edges (6 vertices) the triangles are (0,1,5), (5,1,3) and (1,2,3). The
                // last even edge, when edgeCount is odd, closes to the final bottom vertex.
                triangles.Add(bottomRight - (i % 2 == 0 ? 0 : 1));

                if (i % 2 == 0) {
                    triangles.Add(bottomRight);
                    triangles.Add(i + 1);
                    triangles.Add(bottomRight - (i + 1 < edgeCount ? 2 : 1));
                }
            }
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles.ToArray();
    }

    private void FixedUpdate() {
        for (int i = 0; i < GameMaster.Instance.phObjects.Count; i++) {
            CheckObject(GameMaster.Instance.phObjects[i]);
        }
        for (int i = 0; i < objectsInWater.Count; i++) {
            CheckOutOfWater(i);
        }

        // Idle ripples nudge one random node by up to ±0.025, only while no level change is
        // running and some water remains.
        if (activeCo == null && bottom < 0) {
            float randomSplash = Random.Range(-rippleRange, rippleRange);
            int index = Random.Range(0, nodeCount);
            velocities[index] += randomSplash;
        }

        for (int i = 0; i < nodeCount; i++) {
            // The position is advanced with the old velocity before acceleration applies. From y 1
            // and v 0, y stays 1 and v becomes -0.05.
            float force = springConstant * yPositions[i] + velocities[i] * damping;
            accelerations[i] = -force;
            yPositions[i] += velocities[i];
            velocities[i] += accelerations[i];
        }

        Propagate(16);
        UpdateMeshes();
    }

    private void CheckObject(PhysicsBase pb) {
        if (!pb) {
            GameMaster.Instance.phObjects.Remove(null);
            return;
        }
        if (!pb.enabled || pb.velocity.sqrMagnitude == 0 || pb.rotationPerFrame != 0) {
            return;
        }
        // Only objects whose whole box lies within the water's width are considered.
        if (pb.transform.position.x + pb.boxOffset.x + pb.box.x / 2f > transform.position.x + width / 2f || pb.transform.position.x + pb.boxOffset.x - pb.box.x / 2f < transform.position.x - width / 2f) {
            return;
        }
        float yLevel = transform.position.y;
        // The object splashes only while its box straddles the resting surface level, not the
        // displaced wave.
        if (pb.transform.position.y + pb.boxOffset.y + pb.box.y / 2f > yLevel) {
            if (pb.transform.position.y + pb.boxOffset.y - pb.box.y / 2f < yLevel) {
                float distance = pb.transform.position.x - transform.position.x;
                // Maps the object's local x onto node indices. With width 4, an object 1 unit
                // right of centre lands on (1 + 2) / 4 · 20 = node 15.
                int index = Mathf.RoundToInt((distance - xPositions[0]) / (xPositions[nodeCount - 1] - xPositions[0]) * (nodeCount - 1));
                float dir = pb.velocity.y > 0 ? 1 : -1;
                if (pb.transform.position.y + pb.boxOffset.y - pb.box.y / 2f < yLevel) {
                    if (!objectsInWater.Contains(pb)) {
                        objectsInWater.Add(pb);
                        waterTimers.Add(0);
                        AudioPool.SimpleOneShot3D(splash, splashVolume, pb.transform, 6);
                        if (pb is IWaterable) {
                            ((IWaterable)pb).EnterWater();
                        }
                    }
                }
                // Only a nearly still node takes the impulse, so repeated contacts don't pile up.
                if (Mathf.Abs(velocities[index]) < 0.05f) {
                    velocities[index] += pb.velocity.magnitude * dir;
                }
            }
        }
    }

    private void CheckOutOfWater(int index) {
        PhysicsBase pb = objectsInWater[index];

        //check for water sound things
        if (!(pb is NewPlayer) && pb.enabled && Mathf.Abs(pb.velocity.x) / Time.fixedDeltaTime > 0.5f && Time.time - waterTimers[index] > waterSoundDelay) {
            waterTimers[index] = Time.time;
            AudioPool.SimpleOneShot3D(waterMovement[Random.Range(0, waterMovement.Count)], waterVolume, pb.transform, 4);
        }

        //check for if an object gets far enough away from the water
        if (!pb.enabled || pb.transform.position.y > transform.position.y + height / 2f) {
            if (objectsInWater.Contains(pb)) {
                RemoveFromWater(index, true);
            }
        }
    }

    private void RemoveFromWater(int index, bool playSound) {
        PhysicsBase pb = objectsInWater[index];

        waterTimers.RemoveAt(index);
        objectsInWater.Remove(pb);

        // An exit splash needs an upward speed over 5 units/s.
        if (pb.velocity.y / Time.fixedDeltaTime > 5 && playSound) {
            AudioPool.SimpleOneShot3D(splash, splashVolume, pb.transform, 6);
        }
        if (pb is IWaterable) {
            ((IWaterable)pb).ExitWater();
        }
    }

    /// <summary>
    /// Each pass moves every node toward its neighbours' heights. With heights [0, 1, 0] and spread
    /// 0.01, the outer nodes each gain 0.01 in velocity and height.
    /// </summary>
    private void Propagate(int count) {
        float[] leftSpeeds = new float[nodeCount];
        float[] rightSpeeds = new float[nodeCount];

        for (int i = 0; i < count; i++) {
            for (int j = 0; j < nodeCount; j++) {
                if (j > 0) {
                    leftSpeeds[j] = spread * (yPositions[j] - yPositions[j - 1]);
                    // Heights are not changed until the second loop, so every difference in a pass
                    // comes from the same snapshot.
                    velocities[j - 1] += leftSpeeds[j];
                }
                if (j < nodeCount - 1) {
                    rightSpeeds[j] = spread * (yPositions[j] - yPositions[j + 1]);
                    velocities[j + 1] += rightSpeeds[j];
                }
            }

            for (int j = 0; j < nodeCount; j++) {
                if (j > 0) {
                    yPositions[j - 1] += leftSpeeds[j];
                }
                if (j < nodeCount - 1) {
                    yPositions[j + 1] += rightSpeeds[j];
                }
            }
        }
    }

    /// <summary>
    /// Only vertex positions change, so the UVs and triangles from GenerateMesh remain valid.
    /// </summary>
    private void UpdateMeshes() {
        //also updates the surface line to go with the mesh
        Vector3[] vertices = new Vector3[nodeCount * 2];
        for (int i = 0; i < nodeCount; i++) {
            int bottomRight = nodeCount * 2 - 1 - i;
            vertices[i] = new Vector3(xPositions[i], yPositions[i]);
            vertices[bottomRight] = new Vector3(xPositions[i], bottom);

            surfaceLine.SetPosition(i, new Vector3(xPositions[i], yPositions[i]) + transform.position);
        }
        mesh.vertices = vertices;
    }

    public void DrainWater(float time) {
        // Stopping any running change keeps activeCo pointing at the single active coroutine.
        if (activeCo != null) {
            StopCoroutine(activeCo);
        }
        activeCo = StartCoroutine(ChangeLevel(time, -1));
    }

    public void FillWater(float time) {
        if (activeCo != null) {
            StopCoroutine(activeCo);
        }
        activeCo = StartCoroutine(ChangeLevel(time, 1));
    }

    private IEnumerator ChangeLevel(float time, int dir) {
        float splashTime = 0;
        // dir 1 (FillWater) raises the surface until bottom reaches -height; dir -1 (DrainWater,
        // which OnTrigger calls) lowers it until bottom reaches 0. bottom moves opposite to the
        // surface so the bed stays put.
        while ((bottom < 0 && dir == -1) || (bottom > -height && dir == 1)) {
            // Covers height in about time seconds. For example, height 3 over 2 s moves 1.5 units
            // per second.
            float interval = height / time * Time.deltaTime * dir;
            //move water level
            transform.position += new Vector3(0, interval);
            bottom -= interval;

            splashTime += Time.deltaTime;
            // Extra splashes of up to ±0.2 land every 0.1 s while the level moves, skipping
            // already lively nodes.
            if (splashTime > splashInterval) {
                float randomSplash = Random.Range(-0.2f, 0.2f);
                int index = Random.Range(0, nodeCount);
                if (Mathf.Abs(velocities[index]) < 0.25f) {
                    velocities[index] += randomSplash;
                }
                splashTime = 0;
            }

            yield return null;
        }

        // The last frame can overshoot, so bottom is snapped to its exact end value.
        bottom = dir == 1 ? -height : 0;
        activeCo = null;
        yield break;
    }

    public void OnTrigger() {
        DrainWater(changeLevelSpeed);
    }

    public void OffTrigger() {
        FillWater(changeLevelSpeed);
    }

    /// <summary>
    /// Editor preview: the body extends height below the transform, with a thin strip marking the
    /// surface.
    /// </summary>
    private void OnDrawGizmos() {
        Gizmos.color = new Color(waterColor.r, waterColor.g, waterColor.b, 0.75f);
        Gizmos.DrawCube(new Vector3(transform.position.x, transform.position.y - height / 2, transform.position.z), new Vector3(width, height, 1));

        Gizmos.color = new Color(surfaceColor.r, surfaceColor.g, surfaceColor.b, 0.75f);
        Gizmos.DrawCube(transform.position, new Vector3(width, lineWidth, 1));
    }
}
