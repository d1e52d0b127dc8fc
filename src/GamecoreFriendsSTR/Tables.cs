/*
 * Serializable container whose only data is an array of TableNG entries.
 */
using Gamecore;
using System;
using UnityEngine;

namespace GamecoreFriendsSTR
{
    [Serializable]
    public class Tables
    {
        public TableNG[] ng;

        public Tables() { }
    }
}
