/*
 * Chooses which node runs next: local node names queued at Init are served first, then a server
 * message fetched through the dequeue delegate is mapped to a node by its type. Init must run
 * before the other calls, since it fills the shared name registry from nodesData, creates the
 * local queue and stores the delegate. Subclasses supply the network count, the loading of a
 * networked node and optional clearing; currentNodeIndex carries the index each successful network
 * load returns into the next delegate call.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class APINodeQueue 
{
    public delegate ServiceClientMessage DequeueNetworkMessageDelegate(int index);
    
    public APINodeData[] nodesData;

    protected APIData apiData;
    protected APINodeData currentNode;

    /// <summary>
    /// -1 until a network load succeeds, and again after ResetNetworkQueue; it is passed back to
    /// the delegate so the subclass can pick the next message.
    /// </summary>
    int currentNodeIndex = -1;
    private DequeueNetworkMessageDelegate dequeueNetworkMessage;
    private Queue<string> localQueue;
    private object localLock = new object();
    private string typeName;

    public abstract int CountNetworkItems { get; }
    public int CountLocalItems
    {
        get
        {
            int returnValue = 0;
            lock (localLock)
                if (localQueue != null)
                    returnValue = localQueue.Count;

            return returnValue;
        }
    }

    public APINodeData CurrentNode { get { return currentNode; } }
    public bool IsCurrentNodeDone()
    {
        return currentNode == null || currentNode.IsNodeDone;
    }

    public void Init(DequeueNetworkMessageDelegate dequeueNetworkMessageHandler, bool autoRunLocalNodes = false)
    {
        typeName = this.GetType().ToString();
        apiData = APIData.GetInstance();
        dequeueNetworkMessage = dequeueNetworkMessageHandler;

        lock (localLock)
        {
            localQueue = new Queue<string>();
            // nodesData must be set before Init; local nodes are queued in array order, and only
            // when autoRunLocalNodes is true.
            foreach (APINodeData nodeData in nodesData)
            {
                nodeData.AddNameToLookup();
                
                if (autoRunLocalNodes && nodeData.isLocalNode)
                    localQueue.Enqueue(nodeData.nodeName);
            }
        }
    }

    public bool RunNextNode()
    {
        bool nodeWasRun = false;

        // A local node that is not found or fails to load does not end the call: it falls through
        // to the network path, so one call can consume a local name and still run a server
        // message.
        if (CountLocalItems > 0)
        {
            string localNodeName;
            lock (localLock)
                localNodeName = localQueue.Dequeue();

            currentNode = APINodeData.GetApiNodeDataByName(localNodeName);
            if (currentNode != null)
            {
                if (currentNode.LoadNewInstance())
                    return true;
            }
            else
                ULogger.Error().Invoke("Node named: '" + localNodeName + "' was not found!");
        }

        ServiceClientMessage networkMessage = null;
        if (dequeueNetworkMessage != null)
            networkMessage = dequeueNetworkMessage(currentNodeIndex);

        if (networkMessage != null)
        {
            ULogger.Info().Invoke("ClientMessage '" + networkMessage.type + "' was dequeued and will now be processed");
            currentNode = APINodeData.GetApiNodeDataByName(networkMessage.type);

            // currentNode is set from the message type even when no entry matches, and the clear
            // hook runs before the load.
            if (networkMessage.isClearingMessage)
                ClearMessageQueue();

            int index = LoadNetworkedInstance(networkMessage);
            // A negative index means nothing was loaded; currentNodeIndex keeps its previous value
            // and the call returns false.
            if (index > -1)
            {
                currentNodeIndex = index;
                nodeWasRun = true;
            }
        }

        return nodeWasRun;
    }

    protected abstract int LoadNetworkedInstance(ServiceClientMessage clientMessage);

    /// <summary>
    /// Allows for ad hoc running of a single ApiNode
    /// </summary>
    /// <param name="nodeName"></param>
    /// <param name="clearExistingNodes"></param>
    /// <param name="data"></param>
    public void RunNodeNow(string nodeName, bool clearExistingNodes = true, object data = null)
    {
        currentNode = APINodeData.GetApiNodeDataByName(nodeName);
        if (currentNode != null)
        {
            // Clearing happens before loading, and the result of LoadNewInstance is not checked,
            // so a disabled or prefab-less node still leaves the queues cleared.
            if (clearExistingNodes)
                ClearMessageQueue();
            currentNode.LoadNewInstance(data);
        }
        else
            ULogger.Error().Invoke("Node named: '" + nodeName + "' was not found!");
    }

    public virtual void PrintQueuesCount()
    {
        ULogger.Info().Invoke(typeName + ": NetQueue size = " + CountNetworkItems + "; LocalQueue size = " + CountLocalItems);
    }

    public virtual void ResetNetworkQueue()
    {
        currentNodeIndex = -1;
    }

    protected virtual void ClearMessageQueue(){}
}
