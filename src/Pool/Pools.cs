/*
 * Static registry of lazily built object pools for GUI effects, triangles, food, powerups, nodes,
 * axons, virtual units and blob renderers. On first read, each property builds its UnitPool from a
 * PoolInstantiator function and an initial size. It then overrides the growth step, which Init had
 * set equal to that size, and later reads return the same instance from the static field. Plain,
 * client and server variants of one unit type are separate pools with separate instantiators, and
 * they share no units.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Pool
{
    public class Pools
    {
        /// <summary>
        /// The body is empty, so calling this builds no pool; each pool is still created by its
        /// property on first read.
        /// </summary>
        public static void InitClientPools()
        {
        }

        #region Pools

        #region GUI

        /// <summary>
        /// Built on first read with 25 ripples. When all are in use, the next Get adds 5, so
        /// capacity steps 25, 30, 35.
        /// </summary>
        public static UnitPool<Ripple.RippleUnit> RipplePool
        {
            get
            {
                if (_ripplePool == null)
                {
                    _ripplePool = UnitPool<Ripple.RippleUnit>.LoadNew(PoolInstantiator.InstantiateRipple, 25);
                    _ripplePool.AutoExpandValue = 5;
                }
                return _ripplePool;
            }
        }

        private static UnitPool<Ripple.RippleUnit> _ripplePool;

        /// <summary>
        /// Mobile tip pool of 3 that grows by 1, so a fourth tip shown at once makes it 4.
        /// </summary>
        public static UnitPool<IngameTipMobile> IngameMobileTipPool
        {
            get
            {
                if (_ingameTipMobilePool == null)
                {
                    _ingameTipMobilePool = UnitPool<IngameTipMobile>.LoadNew(PoolInstantiator.InstantiateIngameMobileTip, 3);
                    _ingameTipMobilePool.AutoExpandValue = 1;
                }
                return _ingameTipMobilePool;
            }
        }

        private static UnitPool<IngameTipMobile> _ingameTipMobilePool;

        /// <summary>
        /// Web tip pool sized like the mobile one: 3 to start and 1 more each time Get finds it
        /// empty.
        /// </summary>
        public static UnitPool<IngameTipWeb> IngameTipWebPool
        {
            get
            {
                if (_ingameTipWebPool == null)
                {
                    _ingameTipWebPool = UnitPool<IngameTipWeb>.LoadNew(PoolInstantiator.InstantiateIngameWebTip, 3);
                    _ingameTipWebPool.AutoExpandValue = 1;
                }
                return _ingameTipWebPool;
            }
        }

        private static UnitPool<IngameTipWeb> _ingameTipWebPool;

        #endregion


        #region Triangles

        /// <summary>
        /// 200 triangles up front; the 201st concurrent Get adds 10, giving 210.
        /// </summary>
        public static UnitPool<Triangle> TrianglePool
        {
            get
            {
                if (_trianglePool == null)
                {
                    _trianglePool = UnitPool<Triangle>.LoadNew(PoolInstantiator.InstantiateTriangle, 200);
                    _trianglePool.AutoExpandValue = 10;
                }
                return _trianglePool;
            }
        }

        private static UnitPool<Triangle> _trianglePool;

        /// <summary>
        /// Uses the same 200 and 10 figures as TrianglePool but holds its own units, made by the
        /// client instantiator.
        /// </summary>
        public static UnitPool<Triangle> ClientTrianglePool
        {
            get
            {
                if (_clientTrianglePool == null)
                {
                    _clientTrianglePool = UnitPool<Triangle>.LoadNew(PoolInstantiator.InstantiateClientTriangle, 200);
                    _clientTrianglePool.AutoExpandValue = 10;
                }
                return _clientTrianglePool;
            }
        }

        private static UnitPool<Triangle> _clientTrianglePool;

        /// <summary>
        /// Server counterpart of ClientTrianglePool with equal sizing. Each unit is bound to the
        /// pool that created it, so units do not move between the three triangle pools.
        /// </summary>
        public static UnitPool<Triangle> ServerTrianglePool
        {
            get
            {
                if (_serverTrianglePool == null)
                {
                    _serverTrianglePool = UnitPool<Triangle>.LoadNew(PoolInstantiator.InstantiateServerTriangle, 200);
                    _serverTrianglePool.AutoExpandValue = 10;
                }
                return _serverTrianglePool;
            }
        }

        private static UnitPool<Triangle> _serverTrianglePool;

        #endregion

        #region Food

        /// <summary>
        /// The largest starting size here is 10000 food units, all created inside this getter on
        /// first read. Growth is 500, so the 10001st concurrent Get brings it to 10500.
        /// </summary>
        public static UnitPool<Food> FoodPool
        {
            get
            {
                if (_foodPool == null)
                {
                    _foodPool = UnitPool<Food>.LoadNew(PoolInstantiator.InstantiateFood, 10000);
                    _foodPool.AutoExpandValue = 500;
                }
                return _foodPool;
            }
        }

        private static UnitPool<Food> _foodPool;

        /// <summary>
        /// 100 powerups, growing 50 at a time: 100, 150, 200.
        /// </summary>
        public static UnitPool<Powerup> PowerupPool
        {
            get
            {
                if (_powerupPool == null)
                {
                    _powerupPool = UnitPool<Powerup>.LoadNew(PoolInstantiator.InstantiatePowerup, 100);
                    _powerupPool.AutoExpandValue = 50;
                }
                return _powerupPool;
            }
        }

        private static UnitPool<Powerup> _powerupPool;

        /// <summary>
        /// Client powerups, sized like PowerupPool at 100 plus 50 per expansion.
        /// </summary>
        public static UnitPool<Powerup> ClientPowerupPool
        {
            get
            {
                if (_clientPowerupPool == null)
                {
                    _clientPowerupPool = UnitPool<Powerup>.LoadNew(PoolInstantiator.InstantiateClientPowerup, 100);
                    _clientPowerupPool.AutoExpandValue = 50;
                }
                return _clientPowerupPool;
            }
        }

        private static UnitPool<Powerup> _clientPowerupPool;

        /// <summary>
        /// Server powerups with the same 100 and 50.
        /// </summary>
        public static UnitPool<Powerup> ServerPowerupPool
        {
            get
            {
                if (_serverPowerupPool == null)
                {
                    _serverPowerupPool = UnitPool<Powerup>.LoadNew(PoolInstantiator.InstantiateServerPowerup, 100);
                    _serverPowerupPool.AutoExpandValue = 50;
                }
                return _serverPowerupPool;
            }
        }

        private static UnitPool<Powerup> _serverPowerupPool;

        /// <summary>
        /// Client food with 10000 to start and 500 per expansion, like FoodPool.
        /// </summary>
        public static UnitPool<Food> ClientFoodPool
        {
            get
            {
                if (_clientFoodPool == null)
                {
                    _clientFoodPool = UnitPool<Food>.LoadNew(PoolInstantiator.InstantiateClientFood, 10000);
                    _clientFoodPool.AutoExpandValue = 500;
                }
                return _clientFoodPool;
            }
        }

        private static UnitPool<Food> _clientFoodPool;

        /// <summary>
        /// Server food with the same figures; once all three food pools have been read, together
        /// they hold 30000 units.
        /// </summary>
        public static UnitPool<Food> ServerFoodPool
        {
            get
            {
                if (_serverFoodPool == null)
                {
                    _serverFoodPool = UnitPool<Food>.LoadNew(PoolInstantiator.InstantiateServerFood, 10000);
                    _serverFoodPool.AutoExpandValue = 500;
                }
                return _serverFoodPool;
            }
        }

        private static UnitPool<Food> _serverFoodPool;

        #endregion

        #region Nodes

        /// <summary>
        /// 5000 nodes at first and 500 more whenever free runs out, so the pool grows 5000, 5500,
        /// 6000.
        /// </summary>
        public static UnitPool<Node> NodePool
        {
            get
            {
                if (_nodePool == null)
                {
                    _nodePool = UnitPool<Node>.LoadNew(PoolInstantiator.InstantiateNode, 5000);
                    _nodePool.AutoExpandValue = 500;
                }
                return _nodePool;
            }
        }

        private static UnitPool<Node> _nodePool;

        /// <summary>
        /// Client nodes, with the same 5000 and 500.
        /// </summary>
        public static UnitPool<Node> ClientNodePool
        {
            get
            {
                if (_clientNodePool == null)
                {
                    _clientNodePool = UnitPool<Node>.LoadNew(PoolInstantiator.InstantiateClientNode, 5000);
                    _clientNodePool.AutoExpandValue = 500;
                }
                return _clientNodePool;
            }
        }

        private static UnitPool<Node> _clientNodePool;

        /// <summary>
        /// Server nodes, with the same 5000 and 500.
        /// </summary>
        public static UnitPool<Node> ServerNodePool
        {
            get
            {
                if (_serverNodePool == null)
                {
                    _serverNodePool = UnitPool<Node>.LoadNew(PoolInstantiator.InstantiateServerNode, 5000);
                    _serverNodePool.AutoExpandValue = 500;
                }
                return _serverNodePool;
            }
        }

        private static UnitPool<Node> _serverNodePool;

        #endregion

        #region Axons

        /// <summary>
        /// 5000 axons growing by 500; the backing field is declared further down with the other
        /// axon fields.
        /// </summary>
        public static UnitPool<Axon> AxonPool
        {
            get
            {
                if (_axonPool == null)
                {
                    _axonPool = UnitPool<Axon>.LoadNew(PoolInstantiator.InstantiateAxon, 5000);
                    _axonPool.AutoExpandValue = 500;
                }
                return _axonPool;
            }
        }

        /// <summary>
        /// Client axons, with the same 5000 and 500.
        /// </summary>
        public static UnitPool<Axon> ClientAxonPool
        {
            get
            {
                if (_clientAxonPool == null)
                {
                    _clientAxonPool = UnitPool<Axon>.LoadNew(PoolInstantiator.InstantiateClientAxon, 5000);
                    _clientAxonPool.AutoExpandValue = 500;
                }
                return _clientAxonPool;
            }
        }

        private static UnitPool<Axon> _clientAxonPool;

        /// <summary>
        /// Server axons start at 5000 like the others but grow by only 100, so the 5001st
        /// concurrent Get gives 5100 rather than 5500.
        /// </summary>
        public static UnitPool<Axon> ServerAxonPool
        {
            get
            {
                if (_serverAxonPool == null)
                {
                    _serverAxonPool = UnitPool<Axon>.LoadNew(PoolInstantiator.InstantiateServerAxon, 5000);
                    _serverAxonPool.AutoExpandValue = 100;
                }
                return _serverAxonPool;
            }
        }

        private static UnitPool<Axon> _serverAxonPool;

        /// <summary>
        /// No growth step is set here, so the value Init took from the size of 1 stays, and each
        /// Get on an empty pool adds one virtual axon.
        /// </summary>
        public static UnitPool<VirtualAxon> VirtualAxonPool
        {
            get
            {
                if (_virtualAxonPool == null)
                {
                    _virtualAxonPool = UnitPool<VirtualAxon>.LoadNew(PoolInstantiator.InstantiateVirtualAxon, 1);
                }
                return _virtualAxonPool;
            }
        }

        /// <summary>
        /// 3 grab axons, growing by 1.
        /// </summary>
        public static UnitPool<VirtualGrabAxon> VirtualGrabAxonPool
        {
            get
            {
                if (_grabAxonPool == null)
                {
                    _grabAxonPool = UnitPool<VirtualGrabAxon>.LoadNew(PoolInstantiator.InstantiateVirtualGrabAxon, 3);
                    _grabAxonPool.AutoExpandValue = 1;
                }
                return _grabAxonPool;
            }
        }

        private static UnitPool<Axon> _axonPool;
        private static UnitPool<VirtualAxon> _virtualAxonPool;
        private static UnitPool<VirtualGrabAxon> _grabAxonPool;

        #endregion


        #region Virtuals

        /// <summary>
        /// Like VirtualAxonPool, this keeps the step Init set from the size: it starts at 1 and
        /// adds 1 when empty.
        /// </summary>
        public static UnitPool<VirtualPowerup> VirtualPowerupPool
        {
            get
            {
                if (_virtualPowerupPool == null)
                {
                    _virtualPowerupPool = UnitPool<VirtualPowerup>.LoadNew(PoolInstantiator.InstantiateVirtualPowerup, 1);
                }
                return _virtualPowerupPool;
            }
        }

        /// <summary>
        /// Same as VirtualPowerupPool: one unit, growing one at a time.
        /// </summary>
        public static UnitPool<VirtualNode> VirtualNodePool
        {
            get
            {
                if (_virtualNodePool == null)
                {
                    _virtualNodePool = UnitPool<VirtualNode>.LoadNew(PoolInstantiator.InstantiateVirtualNode, 1);
                }
                return _virtualNodePool;
            }
        }

        private static UnitPool<VirtualPowerup> _virtualPowerupPool;
        private static UnitPool<VirtualNode> _virtualNodePool;

        #endregion

        #region BlobRenderers

        /// <summary>
        /// 100 * 10 gives 1000 renderers up front, and when all are in use, 500 more bring it to
        /// 1500. The log line appears once, when the pool is created.
        /// </summary>
        public static UnitPool<BlobRenderer> BlobRendererPool
        {
            get
            {
                if (_blobRendererPool == null)
                {
                    Debug.Log("Creating blob renderer pool");
                    _blobRendererPool = UnitPool<BlobRenderer>.LoadNew(PoolInstantiator.InstantiateBlobRenderer, 100 * 10);
                    _blobRendererPool.AutoExpandValue = 500;
                }
                return _blobRendererPool;
            }
        }

        private static UnitPool<BlobRenderer> _blobRendererPool;

        #endregion

        #endregion
    }
}
