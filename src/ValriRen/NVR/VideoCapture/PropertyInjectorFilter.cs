/*
 * Attaches extra properties to frames by image key as they pass through the filter chain. A
 * persistent bag stays attached to every frame with its key, losing only properties removed by
 * expiry. A volatile bag is merged into the next frame with its key and then discarded. Callers
 * may add properties from other threads under a shared lock. Execute first drops expired
 * persistent properties, then merges the bags unless the queue is over its buffer limit, in which
 * case the frame is recorded as dropped, and finally hands the frame on.
 */
using ValriRen.NVR.Utilities;
using System;
using System.Collections.Generic;

namespace ValriRen.NVR.VideoCapture
{
    public class PropertyInjectorFilter : ImageOperationBase
    {
        private object _sync = new object();

        /// <summary>
        /// Keyed by image key; each bag is added to every matching frame.
        /// </summary>
        private Dictionary<int, BasicPropertyBag> _persistant = new Dictionary<int, BasicPropertyBag>();
        /// <summary>
        /// Keyed by image key; a bag is consumed by the first matching frame that is not dropped.
        /// </summary>
        private Dictionary<int, BasicPropertyBag> _volatile = new Dictionary<int, BasicPropertyBag>();

        /// <summary>
        /// Holds one property name and expiry per image key, so a later expiring property for the
        /// same key replaces the earlier entry, and only the latest one is removed when its time
        /// passes.
        /// </summary>
        private Dictionary<int, Tuple<string, DateTime>> _persistant_expiry = new Dictionary<int, Tuple<string, DateTime>>();

        public PropertyInjectorFilter()
        {
            this.FilterName = "PropertyInjectorFilter";
        }

        public void AddPersistant( int id, string name, object data, DateTime? expiry = default( DateTime? ) )
        {
            lock ( _sync )
            {
                if ( !_persistant.ContainsKey( id ) )
                {
                    _persistant[id] = new BasicPropertyBag();
                }

                _persistant[id].Set( name, data );

                // if expiry is set, add expiry in another dictionary, the key will allow me to do the ff
                // keep the key in the dictionaries above
                // automatically remove the props in the key if after the expiry
                if ( expiry.HasValue )
                {
                    _AddPersistantExpiry( id, name, expiry.Value );
                }
            }
        }

        /// <summary>
        /// Applies only to keys that already have a persistent bag; if there are none, the call
        /// does nothing.
        /// </summary>
        public void AddPersistant( string name, object data, DateTime? expiry = default( DateTime? ) )
        {
            lock ( _sync )
            {
                foreach ( int id in _persistant.Keys )
                {
                    _persistant[id].Set( name, data );

                    if ( expiry.HasValue )
                    {
                        _AddPersistantExpiry( id, name, expiry.Value );
                    }
                }
            }
        }

        private void _AddPersistantExpiry( int id, string name, DateTime expiry )
        {
            // C# locks are re-entrant, so taking _sync here while the public caller already holds
            // it does not block.
            lock ( _sync )
            {
                _persistant_expiry[id] = new Tuple<string, DateTime>( name, expiry );
            }
        }

        private void _RemoveExpired()
        {
            // check expiry of persitant props
            List<Tuple<int, string>> to_remove = new List<Tuple<int, string>>();

            lock ( _sync )
            {
                // Expired entries are gathered first and removed afterwards, because a dictionary
                // cannot be modified while its keys are being enumerated.
                foreach ( int id in _persistant_expiry.Keys )
                {
                    // An expiry at or before the current time counts as expired.
                    if ( _persistant_expiry[id].Item2 <= DateTime.Now )
                    {
                        to_remove.Add( new Tuple<int, string>( id, _persistant_expiry[id].Item1 ) );
                    }
                }

                foreach ( Tuple<int, string> item in to_remove )
                {
                    if ( _persistant.ContainsKey( item.Item1 ) )
                    {
                        _persistant[item.Item1].Remove( item.Item2 );
                    }

                    // The expiry entry is dropped even if its key no longer has a persistent bag.
                    _persistant_expiry.Remove( item.Item1 );
                }
            }
        }

        public void AddVolatile( int id, string name, object data )
        {
            lock ( _sync )
            {
                if ( !_volatile.ContainsKey( id ) )
                {
                    _volatile[id] = new BasicPropertyBag();
                }

                _volatile[id].Set( name, data );
            }
        }

        /// <summary>
        /// Like the persistent overload, this reaches only keys that already hold a pending
        /// volatile bag.
        /// </summary>
        public void AddVolatile( string name, object data )
        {
            lock ( _sync )
            {
                foreach ( int id in _volatile.Keys )
                {
                    _volatile[id].Set( name, data );
                }
            }
        }

        protected override void Execute( ImageData image_data )
        {
            // Runs for every frame, including frames dropped below, so expiry does not depend on
            // the queue load.
            _RemoveExpired();

            if ( this._GetQueueCount() <= BufferLimit )
            {
                lock ( _sync )
                {
                    if ( _persistant.ContainsKey( image_data.ImageKey ) )
                    {
                        image_data.Properties.Add( _persistant[image_data.ImageKey] );
                    }

                    if ( _volatile.ContainsKey( image_data.ImageKey ) )
                    {
                        image_data.Properties.Add( _volatile[image_data.ImageKey] );
                        // Removed after one use; a frame with this key that arrives while the
                        // queue is over the limit does not consume it.
                        _volatile.Remove( image_data.ImageKey );
                    }
                }
            }
            else
            {
                AddFrameDropped( image_data );
            }

            //pass the image to the next filter
            base.Execute( image_data );
        }
    }
}
