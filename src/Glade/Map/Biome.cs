/*
 * Describes a map biome as a kind tag plus an ordered list of map layers that callers fill in.
 */
using System;
using System.Collections.Generic;

namespace Glade.Map
{
    public class Biome
    {
		/// <summary>
		/// These shared instances stay null until assigned.
		/// </summary>
		public static Biome Glade;
		public static Biome Desert;
		public static Biome Forest;
		public static Biome Ocean;
		public static Biome Ice;
		public static Biome Lava;
		public static Biome Spacer;

        /// <summary>
        /// UNDEFINED is value 0, so it is the default of an uninitialized Type.
        /// </summary>
        public enum Type : byte
        {
            UNDEFINED
    		,Glade
    		,Desert
    		,Forest
    		,ForestDungeon
    		,Ocean
    		,Ice
    		,Lava
    		,Spacer
        }
        public Type type;
        public List<MapLayer> layers;
        public Biome(Biome.Type type)
        {
            this.type = type;
            layers = new List<MapLayer>();
        }
        public void AddLayer(MapLayer layer)
        {
            layers.Add(layer);
        }
        /// <summary>
        /// Appends after existing layers, keeping their order; a null list throws
        /// ArgumentNullException.
        /// </summary>
        public void AddLayers(List<MapLayer> layers)
        {
            this.layers.AddRange(layers);
        }
    }
}
