/*
 * Abstract geometry base that keeps its values in a scalar pool with three child buckets
 * (dimensions, factors, miscellaneous) and forwards each bucket's change event to an abstract hook
 * that derived geometries implement. The dimension and factor hooks run inside a Transaction on
 * this object, while the miscellaneous hook does not. A replaceable transaction manager drives the
 * Events manager's start and end, and its Key becomes the lock used by the getters and FastWrite.
 * Serialization writes and reads the pool inside a header of ObjectTypeId and Version. Reading
 * detaches the bucket events, disposes and clears the buckets, reads them, then reattaches the
 * events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CalroVex.Utils;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.General.FastSerialization;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.RheologyGeneral;
using CalroVex.CommonComponents.RheologyGeneral.Geometries;

namespace CalroVex.CommonComponents.InstrumentElectroForce.Geometry
{
    public abstract class GeometryBase : IHasScalars, IVeryFastSerializable, IVersionable, IGeometryTransaction, IDisposable, ITransactionable, IGeometryParameters
    {
        #region private fields
        /// <summary>
        /// The pool is created by the field initializer so that the constructor and the
        /// TransactionManager setter can already use it.
        /// </summary>
        private ScalarPool _scalars = new ScalarPool(ScalarBucketIdsInstrument.Geometry);
        private ScalarBucket _dimBucket;
        private ScalarBucket _factorsBucket;
        private ITransactionManager _transactionManager;

        /// <summary>
        /// Lock for the bucket getters, ScalarPool and FastWrite; the TransactionManager setter
        /// replaces it with the manager's Key.
        /// </summary>
        protected object key = new object();
        #endregion

        public GeometryBase()
        {
            // Events must exist before TransactionManager is assigned, because the setter reads
            // Events.TransactionActive.
            Events = new TransactedEventsManager(this);
            TransactionManager = new TransactionManager();
            _factorsBucket = _scalars.AddBucket(ScalarBucketIdsInstrument.GeometryFactors);
            _dimBucket = _scalars.AddBucket(ScalarBucketIdsInstrument.GeometryDimensions);
            _scalars.AddBucket(ScalarBucketIdsInstrument.GeometryMiscellaneous);

            // This runs only after the buckets are added, because it reaches them through the
            // DimBucket, MiscBucket and FactorsBucket getters.
            connectBucketEvents();
        }

        protected abstract void OnDimensionChanged(MultipleEventArgs e);

        protected abstract void OnMiscellaneousChanged(MultipleEventArgs e);

        protected abstract void OnFactorsChanged(MultipleEventArgs e);

        public ScalarBucket DimBucket
        {
            get
            {
                lock (key)
                {
                    if (_scalars == null)
                        return null;

                    // The result is cached after the first lookup, and disposeScalarPool clears
                    // the cache, so the next read fetches the bucket from the pool again.
                    return _dimBucket ??= _scalars.GetChildBucket(ScalarBucketIdsInstrument.GeometryDimensions);
                }
            }
        }

        public ScalarBucket FactorsBucket
        {
            get
            {
                lock (key)
                {
                    if (_scalars == null)
                        return null;

                    return _factorsBucket ??= _scalars.GetChildBucket(ScalarBucketIdsInstrument.GeometryFactors);
                }
            }
        }

        public ScalarBucket MiscBucket
        {
            get
            {
                lock (key)
                {
                    if (_scalars == null)
                        return null;

                    // Unlike the other two getters, this one is not cached and asks the pool on
                    // every read.
                    return _scalars.GetChildBucket(ScalarBucketIdsInstrument.GeometryMiscellaneous);
                }
            }
        }

        private void connectBucketEvents()
        {
            _scalars.Events.OnChanged += ScalarChanged;
            DimBucket.Events.OnChanged += DimensionChanged;
            MiscBucket.Events.OnChanged += MiscellaneousChanged;
            FactorsBucket.Events.OnChanged += FactorsChanged;
        }

        private void disconnectBucketEvents()
        {
            _scalars.Events.OnChanged -= ScalarChanged;
            DimBucket.Events.OnChanged -= DimensionChanged;
            MiscBucket.Events.OnChanged -= MiscellaneousChanged;
            FactorsBucket.Events.OnChanged -= FactorsChanged;
        }

        /// <summary>
        /// Releases all three buckets and the pool, then nulls both cached bucket fields; the
        /// events are detached first, before anything is disposed.
        /// </summary>
        private void disposeScalarPool()
        {
            disconnectBucketEvents();
            DimBucket.Dispose();
            MiscBucket.Dispose();
            FactorsBucket.Dispose();
            _scalars.Dispose();
            _dimBucket = null;
            _factorsBucket = null;
        }

        private void ScalarChanged(object sender, MultipleEventArgs e)
        {
        }

        private void DimensionChanged(object sender, MultipleEventArgs e)
        {
            // The hook runs inside a Transaction opened on this geometry, which is disposed when
            // the block ends; MiscellaneousChanged below calls its hook with no transaction.
            using (Transaction t = Transaction.On(this))
            {
                OnDimensionChanged(e);
            }
        }

        private void MiscellaneousChanged(object sender, MultipleEventArgs e)
        {
            OnMiscellaneousChanged(e);
        }

        private void FactorsChanged(object sender, MultipleEventArgs e)
        {
            using (Transaction t = Transaction.On(this))
            {
                OnFactorsChanged(e);
            }
        }

        #region Properties

        public ScalarPool ScalarPool
        {
            get
            {
                lock (key)
                {
                    return _scalars;
                }
            }
        }

        public ITransactionManager TransactionManager
        {
            get
            {
                return _transactionManager;
            }

            set
            {
                // unregister event handlers of old manager first
                if (null != _transactionManager)
                {
                    _transactionManager.OnStartTransaction -= onStartTransaction;
                    _transactionManager.OnEndTransaction -= onEndTransaction;
                }

                // create a new one if client call with null
                _transactionManager = value ?? new TransactionManager();

                // From here on, every lock (key) in this class uses the manager's lock object, so
                // geometries given the same manager lock the same object.
                key = _transactionManager.Key;

                // make sure we are in synch
                if ((_transactionManager.TransactionActive) && (!Events.TransactionActive))
                {
                    // For example, a manager handed over while its transaction is already active
                    // starts the Events transaction here, and its later OnEndTransaction ends it.
                    Events.StartTransaction();
                }
                else if ((!_transactionManager.TransactionActive) && (Events.TransactionActive))
                {
                    Events.EndTransaction();
                }

                // hook up event handlers
                _transactionManager.OnStartTransaction += onStartTransaction;
                _transactionManager.OnEndTransaction += onEndTransaction;

                _scalars.TransactionManager = _transactionManager;
            }
        }

        private void onStartTransaction(object sender, EventArgs args)
        {
            Events.StartTransaction();
        }

        private void onEndTransaction(object sender, EventArgs args)
        {
            Events.EndTransaction();
        }

        /// <summary>
        /// Assigned once in the constructor, before TransactionManager, which depends on it.
        /// </summary>
        public TransactedEventsManager Events { get; private set; }

        #endregion

        #region FastSerialization

        public void FastWrite(BinaryWriter writer, object o)
        {
            lock (key)
            {
                // The helper brackets the content, with PreWrite before it and PostWrite after it;
                // FastRead builds its read helper from the same ObjectTypeId and Version.
                FastSerializationWriteHelper2 whelper = new FastSerializationWriteHelper2(ObjectTypeId, Version, writer);
                whelper.PreWrite();
                FastWriteContent(writer, o);
                whelper.PostWrite();
            }
        }

        private void FastWriteContent(BinaryWriter writer, object o)
        {
            // Only writes a trace of all the buckets before the pool is serialized and changes no
            // data.
            DumpScalars();
            ScalarPool.FastWrite(writer, o);
        }

        public bool FastRead(BinaryReader reader, IFastSerializationLog log, object o)
        {
            CheckParameter.ForNull(reader);

            // The read helper handles the surrounding header and calls FastReadContent for the
            // content.
            FastSerializationReadHelper rhelper = new FastSerializationReadHelper(ObjectTypeId, Version,
                new FastReadContentHandler(FastReadContent));
            return rhelper.Read(reader, log, this);
        }

        private bool FastReadContent(BinaryReader reader, IFastSerializationLog log, byte thisVersion, int thisByteCount,
            object o)
        {
            // Bucket events are detached before the old buckets are released and the new ones are
            // read. They are reattached only afterwards, so the hooks see the buckets just read
            // rather than the released ones; the miscellaneous hook then runs once for the values
            // read, which no event reported.
            disconnectBucketEvents();
            // This also nulls the cached bucket fields, so connectBucketEvents below fetches the
            // buckets from the pool after it has been read.
            disposeScalarPool();
            _scalars.Clear(); // clear all scalar buckets before reading in the scalars
            _scalars.FastRead(reader, log, o);
            connectBucketEvents();
            OnMiscellaneousChanged(new MultipleEventArgs());
            DumpScalars();
            _scalars.GetLocation(_factorsBucket);
            // Reports success unconditionally once the content has been read.
            return true;
        }

        #endregion

        #region IFastSerializable

        public abstract byte Version { get; }
        protected abstract short ObjectTypeId { get; }

        #endregion

        #region IGeometryParameters implementation

        public virtual string GeometryTypeLabel => "Unknown";

        /// <summary>
        /// Builds the parameter list from the pool with geometry type -1, the overridable
        /// DimensionScalars and AdditionalOptionalParameters, and an empty list for the remaining
        /// argument.
        /// </summary>
        public virtual List<IParameterInformation> GetGeometryParameters(IGeometryParametersHelperBase geometryHelper)
        {
            return new RheologyFileGeometryParameters().GetGeometryParameters(ScalarPool, (GeometryType)(-1),
                DimensionScalars, AdditionalOptionalParameters, new List<GeometryDimensionInformation>(), geometryHelper);
        }

        /// <summary>
        /// A new empty list on each access; derived classes override it to list their dimension
        /// scalars.
        /// </summary>
        protected virtual List<GeometryDimensionInformation> DimensionScalars => new List<GeometryDimensionInformation>();

        protected virtual List<OptionalParameter> AdditionalOptionalParameters => new List<OptionalParameter>();

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Does not call dispose(bool), so the buckets and the manager handlers are released only
        /// through dispose(true).
        /// </summary>
        public virtual void Dispose()
        {
            // nothing to do
        }

        /// <summary>
        /// When disposing is false nothing is released.
        /// </summary>
        public void dispose(bool disposing)
        {
            if (disposing)
            {
                disposeScalarPool();
                _transactionManager.OnStartTransaction -= onStartTransaction;
                _transactionManager.OnEndTransaction -= onEndTransaction;
            }
        }

        #endregion

        #region IGeometryTransaction Members

        /// <summary>
        /// Each of these forwards to the current manager and returns its result unchanged.
        /// </summary>
        public int StartTransaction()
        {
            return _transactionManager.StartTransaction();
        }

        public int StartTransaction(bool exceptionOnTimeOut, int milliSeconds)
        {
            return _transactionManager.StartTransaction(exceptionOnTimeOut, milliSeconds);
        }

        public int EndTransaction()
        {
            return _transactionManager.EndTransaction();
        }

        #endregion

        /// <summary>
        /// Trace-only listing of each child bucket of the main bucket, giving its id, each scalar
        /// id with its value, and the ids of its location in the pool.
        /// </summary>
        public void DumpScalars()
        {
            Trace.WriteLine(" ============ dumpScalars ============ " + _scalars.MainBucket.Id.ToString());

            foreach (var bucket in _scalars.GetChildBuckets(_scalars.MainBucket))
            {
                Trace.WriteLine("  Child: " + bucket.Id.ToString() + " count: " + bucket.Ids.Count.ToString());
                for (int i = 0; i < bucket.Ids.Count; i++)
                {
                    Trace.WriteLine("     Scalar: " + bucket.Ids[i].ToString() + " = " + bucket[bucket.Ids[i]]);
                }

                ScalarBucketLocation location = _scalars.GetLocation(bucket);
                Trace.WriteLine("  Location count: " + location.Count.ToString());
                for (int j = 0; j < location.Count; j++)
                {
                    Trace.WriteLine("    Location id:" + location.GetId(j));
                }
            }
        }
    }
}
