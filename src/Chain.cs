/*
 * A hanging vine made of child ChainNode objects, tethered to each other and to this transform,
 * with a LineRenderer redrawn through the nodes every frame. The player can attach at a node
 * index; the tethers are then rebuilt so the upper part hangs between this transform and the
 * player, and the lower part hangs from the player. Cutting at a node frees it and every node
 * below. That piece keeps its internal links and is drawn by the cut node's own LineRenderer. A
 * coroutine on GameMaster thins the piece away, waits for fruit lifetimes, then regrows the nodes
 * from the cut point and reconnects them. connectedNodes counts the leading nodes in the main
 * line. disconnectedNodes holds the head of each cut piece in cut order.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(LineRenderer))]
public class Chain : MonoBehaviour
{
    private float impactForce = 0.1f;
    /// <summary>
    /// Tether spacing: node i is tethered to the anchor at radius * i.
    /// </summary>
    private float radius = 1f;

    private LineRenderer line;

    private List<ChainNode> allNodes = new List<ChainNode>();
    private List<ChainNode> disconnectedNodes = new List<ChainNode>();
    /// <summary>
    /// Nodes at indices from this value up belong to cut pieces and are left out of the main line.
    /// </summary>
    private int connectedNodes;

    private float vineLifetime = 2f;
    private float vineDecayRate = 2f;
    private float regrowRate = 2f;
    private Coroutine regrowRoutine;
    private bool regrowing;
    public string sortingLayerName;
    public int sortingOrder;
    public string fruitLayerName;
    public int fruitOrder;

    private float mainVineWidth;
    private float regrowDelay;

    private bool attached;
    /// <summary>
    /// -1 while no player is attached; otherwise the index given to AttachPlayer.
    /// </summary>
    private int playerAttachIndex = -1;

    private void Start()
    {
        line = GetComponent<LineRenderer>();
        line.useWorldSpace = true;
        line.sortingLayerName = sortingLayerName;
        line.sortingOrder = sortingOrder - 1;

        // Child order gives node order, top to bottom.
        for (int i = 0; i < transform.childCount; i++) { allNodes.Add(transform.GetChild(i).GetComponent<ChainNode>()); }
        connectedNodes = allNodes.Count;

        SetupChain(allNodes, transform);

        line.positionCount = allNodes.Count;
        // Width comes from texture height: a 36-pixel-tall texture gives 0.2 units.
        mainVineWidth = line.material.mainTexture.height/180f;
        line.startWidth = mainVineWidth;
        line.endWidth   = mainVineWidth;

        for (int i = 0; i < connectedNodes; i++)
        {
            // Only Detach nodes get their own line; DetachAtNode and the regrow code draw cut
            // pieces through the cut node's disconnectLine.
            if (allNodes[i].nodeType == ChainNode.NodeType.Detach) { SetNodeLine(allNodes[i]); }
        }
    }

    private void OnEnable()
    {
        // On first enable Start has not run yet and connectedNodes is 0, so this only resets the
        // nodes on later enables, stacking them one unit apart below the anchor.
        for (int i = 0; i < connectedNodes; i++)
        {
            allNodes[i].Teleport(transform.position + new Vector3(0f, -i, 0f));
            allNodes[i].velocity = Vector2.zero;
        }
    }

    private void SetNodeLine(ChainNode node)
    {
        node.disconnectLine = node.gameObject.AddComponent<LineRenderer>();
        node.disconnectLine.textureMode = LineTextureMode.Tile;
        node.disconnectLine.useWorldSpace = true;
        node.disconnectLine.sortingLayerName = sortingLayerName;
        node.disconnectLine.sortingOrder = sortingOrder - 1;
        node.disconnectLine.material = line.material;
        node.disconnectLine.startWidth = line.startWidth;
        node.disconnectLine.endWidth   = line.endWidth;
    }

    public void AttachPlayer(int nodeIndex)
    {
        if (attached) { return; }
        attached = true;
        playerAttachIndex = nodeIndex;

        List<ChainNode> upperNodes = new List<ChainNode>();
        List<ChainNode> lowerNodes = new List<ChainNode>();

        NewPlayer.Instance.outOfControl = false;
        NewPlayer.Instance.onSkateboard = false;
        // Example: nodeIndex 4 with radius 1 ties the player to the anchor at length 3.
        NewPlayer.Instance.AddTether(transform, (nodeIndex-1) * radius);
        NewPlayer.Instance.step = null;
        NewPlayer.Instance.onTether = true;
        NewPlayer.Instance.RemovePlatform();

        for (int i = 0; i < allNodes.Count; i++)
        {
            // Nodes 0 to nodeIndex-1 form the upper part; the rest hang below the player.
            if (i < nodeIndex) { upperNodes.Add(allNodes[i]); }
            else { lowerNodes.Add(allNodes[i]); }
        }

        // The last upper node gets a zero-length tether to the player, so it stays on the player,
        // and the lower part starts one radius below.
        SetupChain(upperNodes, transform, 0, NewPlayer.Instance.transform);
        SetupChain(lowerNodes, NewPlayer.Instance.transform, radius);
    }

    public void DetachPlayer()
    {
        if (!attached) { return; }
        attached = false;
        playerAttachIndex = -1;
        
        NewPlayer.Instance.RemoveAllTethers();
        NewPlayer.Instance.tether = null;
        NewPlayer.Instance.onTether = false;
        NewPlayer.Instance.AddPlatform();

        // Every tether is cleared before the full chain is rebuilt from the anchor.
        for (int i = 0; i < allNodes.Count; i++) { allNodes[i].RemoveAllTethers(); }
        SetupChain(allNodes, transform);
    }

    public void KnockNode(int index, float multiplier = 1f)
    {
        if (index < 0 || index >= allNodes.Count) { return; }
        Vector2 knockDirection = allNodes[index].transform.position - NewPlayer.Instance.transform.position;
        knockDirection.Normalize();
        // Pushes the node away from the player; out-of-range indices are ignored.
        allNodes[index].AddImpulse(knockDirection * 2f * Time.fixedDeltaTime * multiplier);
    }

    public void DetachAtNode(int index)
    {
        // Node 0 cannot be cut because the code reads the node above the cut, and no cut is taken
        // during regrowth.
        if (index == 0 || regrowing) { return; }
        if (NewPlayer.Instance.cutVine) { AudioPool.PlayOneShot(NewPlayer.Instance.cutVine); }        
        if (allNodes[index].sr) { allNodes[index].sr.enabled = false; }

        // The player holds node playerAttachIndex-1, so a cut above it drops the player: attached
        // at 5, cutting at 3 detaches, while cutting at 4 or lower keeps the player on.
        if (index < playerAttachIndex - 1) { DetachPlayer(); }

        allNodes[index - 1].RemoveTether(allNodes[index].transform);
        if (index - 2 >= 0) { allNodes[index - 1].RemoveTether(allNodes[index-2].transform); }

        // Each freed node loses its tether to the node above and to the anchor, but keeps its
        // tether to the node below, so the piece hangs together.
        for (int i = index; i < connectedNodes; i++)
        {
            allNodes[i].RemoveTether(allNodes[i-1].transform);
            allNodes[i].RemoveTether(transform);
            allNodes[i].active = false;
        }

        // Example: 10 connected nodes cut at 6 gives the piece a 4-point line.
        allNodes[index].disconnectLine.positionCount = connectedNodes - index;

        disconnectedNodes.Add(allNodes[index]);
        allNodes[index-1].AddImpulse((allNodes[index-1].transform.position - NewPlayer.Instance.transform.position).normalized * impactForce);
        // The main line now ends just above the cut.
        connectedNodes = index;

        line.positionCount = connectedNodes;

        GameMaster.Instance.StartCoroutine(DecayVine(this, allNodes[index]));
    }

    /// <summary>
    /// Each node is tethered to its neighbours at radius. Middle nodes are also tethered to anchor1
    /// at radius * i, plus one radius while attached because the lower part starts one radius below
    /// the player. With anchor2 they are tethered to it at radius * (count - i - 1): with 4 nodes,
    /// node 2 is 2 from anchor1 and 1 from anchor2.
    /// </summary>
    private void SetupChain(List<ChainNode> nodes, Transform anchor1, float radius1 = 0f, Transform anchor2 = null, float radius2 = 0f){
        for (int i = 0; i < nodes.Count; i++)
        {
            if (i > 0){ nodes[i].AddTether(nodes[i - 1].transform, radius); }
            if (i < nodes.Count-1){ nodes[i].AddTether(nodes[i + 1].transform, radius); }

            if (i > 0 && i < nodes.Count)
            {
                if (anchor2)
                {
                    nodes[i].AddTether(anchor1, radius * i);
                    nodes[i].AddTether(anchor2, radius * (nodes.Count - i - 1));
                }
                else { nodes[i].AddTether(anchor1, radius * (i + (attached?1:0))); }
            }

            // The end nodes take the explicit radius1 and radius2 instead.
            if (i == 0){ nodes[i].AddTether(anchor1, radius1); }
            if (anchor2 && i == nodes.Count - 1){ nodes[i].AddTether(anchor2, radius2); }
        }
    }

    private void Update()
    {

        for(int i = 0; i < connectedNodes; i++)
        {
            if (i == playerAttachIndex - 1) { continue; }
            
            // Clamping makes the end nodes use themselves as one neighbour.
            int prevNode = Mathf.Clamp(i-1, 0, connectedNodes - 1);
            int nextNode = Mathf.Clamp(i + 1, 0, connectedNodes - 1);

            Vector2 direction = allNodes[prevNode].transform.position - allNodes[nextNode].transform.position;
            // The 90-degree offset turns each node's local up axis along the line between its
            // neighbours.
            float angle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
            allNodes[i].transform.eulerAngles = new Vector3 (0f, 0f, angle);
            // The held node is skipped above but set on every pass, so it takes the angle of the
            // last node handled.
            if (playerAttachIndex > -1) { allNodes[playerAttachIndex - 1].transform.eulerAngles = new Vector3(0f, 0f, angle); }
        }

        UpdateLine();
    }

    private void UpdateLine()
    {
        LineRenderer activeLine = line;
        int pointer = -1;

        for (int i = 0; i < allNodes.Count; i++)
        {
            // Reaching the head of a cut piece switches drawing to its own line, starting again at
            // index 0.
            if (disconnectedNodes.Contains(allNodes[i])) {
                pointer = 0;
                activeLine = allNodes[i].disconnectLine;
                // During regrowth each piece line gets an extra first point at the node above to
                // close the gap, which is why RegrowVine adds one to its positionCount.
                if (regrowing)
                {
                    activeLine.SetPosition(0, allNodes[i - 1].transform.position);
                    pointer++;
                }
            }
            else { pointer++; }

            activeLine.SetPosition(pointer, allNodes[i].transform.position);
        }
    }

    private System.Collections.IEnumerator DecayVine(Chain vine, ChainNode node)
    {
        yield return new WaitForSeconds(vine.vineLifetime);
        float start = Time.time;

        // The width falls linearly: halfway through vineDecayRate it is half of mainVineWidth.
        while (Time.time - start < vine.vineDecayRate)
        {
            node.disconnectLine.startWidth = (1 - ((Time.time - start)/(vine.vineDecayRate))) * vine.mainVineWidth;
            node.disconnectLine.endWidth = node.disconnectLine.startWidth;
            yield return null;
        }

        node.disconnectLine.startWidth = 0f;
        node.disconnectLine.endWidth = 0f;

        float addedRegrowDelay = 0f;
        for(int i = allNodes.IndexOf(node); i < allNodes.Count; i++)
        {
            if (allNodes[i].nodeType == ChainNode.NodeType.Grab)
            {
                // Regrowth waits for the longest fruit lifetime among Grab nodes in the cut piece
                // and the nodes below it.
                addedRegrowDelay = Mathf.Max(addedRegrowDelay, allNodes[i].fruit.lifetime);
            }
        }

        // Only one regrow routine runs; later cuts are handled by its wait loop instead.
        if (regrowRoutine == null) { vine.regrowRoutine = GameMaster.Instance.StartCoroutine(RegrowVine(vine, addedRegrowDelay)); }

        yield break;
    }

    private System.Collections.IEnumerator RegrowVine(Chain vine, float addedDelay = 0f)
    {
        float start = Time.time;
        int disNodes = vine.disconnectedNodes.Count;
        while(Time.time - start < vine.regrowDelay + vine.vineLifetime + addedDelay)
        {
            if(disNodes != vine.disconnectedNodes.Count)
            {
                // A further cut while waiting pushes the regrow time back by vineLifetime, and at
                // least until the new piece has decayed.
                start = Mathf.Max(start + vine.vineLifetime, Time.time + vine.vineDecayRate);
                disNodes = vine.disconnectedNodes.Count;
            }
            yield return null;
        }

        // Each piece line gets one more point, for the link to the node above that UpdateLine
        // draws while regrowing.
        for(int i = 0; i < vine.disconnectedNodes.Count; i++){ vine.disconnectedNodes[i].disconnectLine.positionCount++; }

        vine.regrowing = true;

        for(int i = vine.connectedNodes; i < vine.allNodes.Count; i++)
        {
            // All cut nodes restart at the last connected node with rotation reset, so the vine
            // grows out from the cut.
            vine.allNodes[i].Teleport(vine.allNodes[vine.connectedNodes-1].transform.position);
            vine.allNodes[i].transform.localRotation = Quaternion.identity;
        }

        SetupChain(vine.allNodes, vine.transform);

        start = Time.time;
        // Total time is regrowRate * (pieces * 0.5 + 0.5): one piece takes 2 s and two take 3 s at
        // the default rate.
        while (Time.time - start < vine.regrowRate * ((vine.disconnectedNodes.Count * 0.5f) + 0.5f))
        {
            for(int i = 0; i < vine.disconnectedNodes.Count; i++)
            {
                int rev = vine.disconnectedNodes.Count - 1 - i;
                // The newest cut (rev 0) grows first and each earlier piece starts half a
                // regrowRate later, so with two pieces the newest grows over 0–2 s and the older
                // one over 1–3 s.
                float value = Mathf.Clamp01((Time.time - start - (rev * 0.5f * vine.regrowRate)) / vine.regrowRate);
                vine.disconnectedNodes[i].disconnectLine.startWidth = vine.mainVineWidth * value;
                vine.disconnectedNodes[i].disconnectLine.endWidth = vine.mainVineWidth * value;

                // A piece's nodes run from its head up to the head of the piece cut before it, or
                // to the end of the list for the first piece.
                int higherNode = i - 1 < 0 ? vine.allNodes.Count : vine.allNodes.IndexOf(vine.disconnectedNodes[i - 1]);
                int lowerNode = vine.allNodes.IndexOf(vine.disconnectedNodes[i]);

                for (int j = lowerNode; j < higherNode; j++)
                {
                    if (vine.allNodes[j].sr)
                    {
                        vine.allNodes[j].sr.enabled = true;
                        vine.allNodes[j].SetScale(value);
                    }
                }
            }
            // Cut nodes are pushed down every frame so they hang while they grow.
            for(int i = vine.connectedNodes; i < vine.allNodes.Count; i++){ vine.allNodes[i].AddImpulse(Vector2.down); }
            yield return null;
        }

        for(int i = 0; i < vine.allNodes.Count; i++)
        {
            if (vine.allNodes[i].sr)
            {
                vine.allNodes[i].sr.enabled = true;
                vine.allNodes[i].SetScale(1f);
            }
            vine.allNodes[i].active = true;
        }

        vine.connectedNodes = vine.allNodes.Count;
        vine.line.positionCount = vine.connectedNodes;

        for(int i = 0; i < vine.disconnectedNodes.Count; i++)
        {
            vine.disconnectedNodes[i].disconnectLine.startWidth = vine.mainVineWidth;
            vine.disconnectedNodes[i].disconnectLine.endWidth = vine.mainVineWidth;
            // Piece lines are emptied and reset to full width for the next cut.
            vine.disconnectedNodes[i].disconnectLine.positionCount = 0;
        }

        vine.disconnectedNodes.Clear();

        vine.regrowRoutine = null;
        vine.regrowing = false;
        vine.UpdateLine();

        yield break;
    }

    void OnDrawGizmos() {

        Gizmos.color = Color.green;
 
        for(int i=0; i< transform.childCount; i++){
 
            // Each child is linked to the child before it; the first is linked to itself.
            Transform c = transform.GetChild(Mathf.Max(i - 1, 0));
            Transform t = transform.GetChild(i);
 
  
            Gizmos.DrawWireSphere(t.position, 0.15f);
            Gizmos.DrawLine (t.position, c.position);
        }
    }
}
