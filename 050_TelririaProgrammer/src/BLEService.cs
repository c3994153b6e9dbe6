using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Telriria.Programmer.Core;
using Telriria.Programmer.Core.Log;
using Telriria.Programmer.Core.RPC.Model;
using Telriria.Programmer.Events;

namespace Telriria.Programmer
{
	/// <summary>
	/// A service is identified by its UUID alone: equality, hashing and the merge logic all compare
	/// only ID, so two instances with the same UUID are treated as the same service.
	/// </summary>
	public sealed class BLEService : IBLEService
	{
		/// <summary>
		/// Gets the peripheral items identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public UUID ID { get; internal set; }
		/// <summary>
		/// Gets the peripheral that owns this service.
		/// </summary>
		/// <value>The peripheral.</value>
		public BLEPeripheral Peripheral { get; internal set; }
		/// <summary>
		/// Gets the characteristics of this service.
		/// </summary>
		/// <value>The characteristics.</value>
		public List<BLECharacteristic> Characteristics { get; internal set; }
		/// <summary>
		/// Gets the currently known included services.
		/// </summary>
		/// <value>The included services.</value>
		public  List<BLEService> IncludedServices { get; internal set; }
		/// <summary>
		/// Gets a value indicating whether this instance is primary service or secondary service.
		/// </summary>
		/// <value><c>true</c> if this instance is primary; otherwise, <c>false</c>.</value>
		public bool IsPrimary { get; internal set; }

		/// <summary>
		/// Explicit interface members expose the concrete lists and peripheral through the
		/// read-only interface types, so consumers of IBLEService can enumerate but not mutate
		/// them.
		/// </summary>
		IEnumerable<IBLECharacteristic> IBLEService.Characteristics => Characteristics;
		IEnumerable<IBLEService> IBLEService.IncludedServices => IncludedServices;
		IBLEPeripheral IBLEService.Peripheral => Peripheral;
		/// <summary>
		/// Raised once the included services for this service have been updated.
		/// </summary>
		public event EventHandler<BLEPeripheralErrorEventArgs> OnServiceIncludedServicesUpdatedEvent;
		/// <summary>
		/// Raised once the Characteristics for this service have been updated.
		/// </summary>
		public event EventHandler<BLEPeripheralErrorEventArgs> OnServiceCharacteristicsUpdatedEvent;

		/// <summary>
		/// Discovers the bluetooth characteristics of this service that match one of the provided UUIDs.
		/// </summary>
		/// <param name="uuids">The list of characteristics UUID to search for </param>
		/// <remarks>
		/// To scan for all the service characteristics simply provide an emptylist of UUIDs.<br/>
		/// If the operation was successful then upon completion of this method <see cref="Characteristics"/> will be populated <br/>
		/// with only the requested characteristics.
		/// </remarks>
		/// <returns>A <see cref="Task"/> that can be awaited in order to check the result of the Discovery Operation.
		/// Future changes to the discovered services will be dispatched through the OnServiceCharacteristicsUpdatedEvent
		/// event. Should the Discovery process fail, then the exception will be available through the Task.Exception property.
		/// </returns>
		public Task DiscoverCharacteristics(params UUID[] uuids)
		{
			// The peripheral owns the discovery; this service only forwards its own ID, and the
			// result arrives later through Characteristics and the updated event.
			return Peripheral.DiscoverCharacteristicsForService(uuids, ID);
		}

		/// <summary>
		/// Discovers the <see cref="IBLEService.IncludedServices"/> of the current service.
		/// </summary>
		/// <returns>A <see cref="Task"/> that can be awaited in order to check the result of the Discovery Operation.
		/// Future changes to the discovered services will be dispatched through the OnServiceIncludedServicesUpdatedEvent
		/// event. Should the Discovery process fail, then the exception will be available through the Task.Exception property.
		/// </returns>
		/// <param name="serviceUUIDs">The list of services to search for.</param>
		public Task DiscoverIncludedServices(params UUID[] serviceUUIDs)
		{
			return Peripheral.DiscoverIncludedServices(this, serviceUUIDs);
		}
		
		/// <summary>
		/// Return a string with informartion about the service
		/// </summary>
		/// <returns>A string describing the service</returns>
		public override string ToString()
		{
			return $"[Service ID: {ID}; Characteristics count: {Characteristics.Count}]";
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="BLEService"/> class.
		/// </summary>
		/// <param name="ID">UUID of this service.</param>
		internal BLEService(UUID ID)
		{
			// Both lists start empty, so Count and the merge methods can be used before any
			// discovery completes.
			this.ID = ID;
			Characteristics = new List<BLECharacteristic>();
			IncludedServices = new List<BLEService>();
		}

		/// <summary>
		/// Discovers the Descriptors of a Characteristic of this <see cref="BLEService"/>.
		/// </summary>
		/// <remarks>
		/// Should the discovery be successful upon completion of this method the discovered descriptors
		/// will be available in the <see cref="BLECharacteristic.Descriptors"/> property of the requested Charateristic.
		/// Whether the discovery is successful or not can be checked using the Task returned by this method or by subscribing
		/// to the <see cref="OnServiceCharacteristicsUpdatedEvent"/> event.
		/// </remarks>
		/// <returns><see cref="Task"/> holding the result of discovery operation.</returns>
		/// <param name="charateristicID">UUID of the Charateristic to do discovery on.</param>
		internal Task DiscoverDescriptors(UUID charateristicID)
            => Peripheral.DiscoverDescriptorsForCharateristic(charateristicID, ID);

		/// <summary>
		/// Writes the value of a Characteristic of this <see cref="BLEService"/>.
		/// </summary>
		/// <returns>The operation that when awaited the writting of a Characteristic value.</returns>
		/// <param name="characteristicID">The ID of the Characterstic that we want to modify value to.</param>
		/// <param name="data">The data that that we want to write to the Characteristic value.</param>
		/// <param name="withResponse">A value indicating wheter we want to expect a response in future to this write request or not.</param>
		/// <param name="fast">When <see langword="true"/> the characteristic request will be sent to the belonging bluetooth peripheral as soon as possible, skipping the standard queue.</param>
		internal Task WriteCharacteristicValue(UUID characteristicID, byte[] data, bool withResponse, bool fast = false)
			=> Peripheral.WriteCharacteristicValue(ID, characteristicID, data, withResponse, fast);

		/// <summary>
		/// Reads the value of a Characteristic.
		/// </summary>
		/// <returns>The task that needs to be awaited when the read will have succeded.</returns>
		/// <param name="characteristicID">The ID of the Characteristic to read from.</param>
		/// <param name="fast">When <see langword="true"/> the characteristic request will be sent to the belonging bluetooth peripheral as soon as possible, skipping the standard queue.</param>
		internal Task ReadCharacteristicValue(UUID characteristicID, bool fast = false)
			=> Peripheral.ReadCharacteristicValue(ID, characteristicID, fast);

		/// <summary>
		/// Enables or disables notifications of important changes to a Characteristic.
		/// </summary>
		/// <returns>The task to await for the Set operation to happen.</returns>
		/// <param name="characteristicID">Charateristic identifier.</param>
		/// <param name="enabled">If you want to enable or disable notifications.</param>
		/// <param name="fast">When <see langword="true"/> the characteristic request will be sent to the belonging bluetooth peripheral as soon as possible, skipping the standard queue.</param>
		internal Task SetNotifyValueEnabled(UUID characteristicID, bool enabled, bool fast = false)
			=> Peripheral.SetNotifyValueEnabled(ID, characteristicID, enabled, fast);

		/// <summary>
		/// Writes value to a Characteristic descriptor.
		/// </summary>
		/// <returns>The task to await for the operation.</returns>
		/// <param name="charateristicID">Charateristic identifier.</param>
		/// <param name="descriptorID">Descriptor identifier.</param>
		/// <param name="data">The data to be written in the descriptor.</param>
		internal Task WriteDescriptorValue(UUID charateristicID, UUID descriptorID, byte[] data)
			=> Peripheral.WriteDescriptorValue(ID, charateristicID, descriptorID, data);

		/// <summary>
		/// Read the value of a Characteristic descriptor.
		/// </summary>
		/// <returns>The task that can be awaited to obtain the value of the requested descriptor.</returns>
		/// <param name="characteristicID">Charateristic identifier.</param>
		/// <param name="descriptorID">Descriptor identifier.</param>
		internal Task ReadDescriptorValue(UUID characteristicID, UUID descriptorID)
			=> Peripheral.ReadDescriptorValue(ID, characteristicID, descriptorID);

		/// <summary>
		/// Updates the content of the service with information contained in a new one.
		/// </summary>
		/// <param name="sourceService">New source to update this service from.</param>
		internal void MergeWithService(BLEService sourceService)
		{
			MergeIncludedServices(sourceService.IncludedServices);
			MergeCharacteristics(sourceService.Characteristics);
		}

		/// <summary>
		/// Brings IncludedServices in line with a newly discovered list: services present in both
		/// are merged recursively, services missing from the new list are dropped, and new ones are
		/// adopted.
		/// </summary>
		internal void MergeIncludedServices(List<BLEService> servicesToMerge)
		{
			if(IncludedServices == null)
				IncludedServices = new List<BLEService>();

			// The lock is taken on the list instance itself, so any other code touching
			// IncludedServices must lock the same object for this to exclude it.
			lock (IncludedServices)
			{
				//Remove old services
				for (var i = IncludedServices.Count - 1; i >= 0; i--)
				{
					// Walking backwards keeps earlier indices valid while RemoveAt shrinks the
					// list.
					var currentService = IncludedServices.ElementAt(i);
					// The == operator compares by UUID, so a match means the same service ID, not
					// the same object.
					var match = servicesToMerge.Find(svc => svc==currentService);
					if (match != null)
					{
						currentService.MergeWithService(match);
					}
					else
					{
						IncludedServices.RemoveAt(i);
					}
				}

				//add new ones
				foreach (var curSvc in servicesToMerge)
				{
					if (!IncludedServices.Exists(svc => curSvc == svc))
					{
						// Adopted services are re-parented to this service's peripheral so their
						// forwarded calls reach the right device.
						curSvc.Peripheral = Peripheral;
						IncludedServices.Add(curSvc);
					}
				}
			}
		}

		/// <summary>
		/// Unlike included services, characteristics absent from the new list are kept; only
		/// matches are merged and unknown ones added.
		/// </summary>
		internal void MergeCharacteristics(List<BLECharacteristic> charateristicsToMerge)
		{
			if(Characteristics == null)
				Characteristics = new List<BLECharacteristic>();

			lock (Characteristics)
			{
				//Update existing characteristics
				for (var i = Characteristics.Count - 1; i >= 0; i--)
				{
					var currentCharateristic = Characteristics.ElementAt(i);
					var match = charateristicsToMerge.Find(svc => svc==currentCharateristic);
					if (match != null)
					{
						currentCharateristic.MergeWithCharateristic(match);
					}
				}

				//Add new ones
				foreach (var curChar in charateristicsToMerge)
				{
					if (!Characteristics.Exists(svc => curChar == svc))
					{
						// New characteristics are re-parented to this service so their read and
						// write calls route through its ID.
						curChar.Service = this;
						Characteristics.Add(curChar);
					}
				}
			}
		}

		/// <summary>
		/// Dispatches the OnServiceIncludedServicesUpdatedEvent to the library consumers.
		/// </summary>
		/// <param name="optionalError">Potential error that happened before the event could be fired.</param>
		internal void FireOnServiceIncludedServicesUpdatedEvent(ErrorMessage optionalError)
		{
			OnServiceIncludedServicesUpdatedEvent?.Invoke(this, new BLEPeripheralErrorEventArgs(optionalError));
		}

		/// <summary>
		/// Dispatches the OnServiceCharacteristicsUpdatedEvent to the library consumers.
		/// </summary>
		/// <param name="optionalError">Potential error that happened before the event could be fired.</param>
		internal void FireOnServiceCharacteristicsUpdatedEvent(ErrorMessage optionalError)
		{
			// Characteristics may be null here, so the count is logged with a null-conditional.
			LogManager.InternalLogger.DebugFormat("OnPeripheralUpdated: Firing Service {0} Chars updated with number of characteristics: {1}.", ID, Characteristics?.Count);
			OnServiceCharacteristicsUpdatedEvent?.Invoke(this, new BLEPeripheralErrorEventArgs(optionalError));
		}
		
		/// <summary>
		/// Determines wheter the the provided object is equal to the current instance.
		/// </summary>
		/// <returns>true if the two object are equal, false otherwise</returns>
		/// <param name="obj">Object to evaluate</param>
		public override bool Equals(object obj)
		{
			// Any non-BLEService object, including null, is unequal; otherwise only the IDs are
			// compared.
			if (obj == null)
				return false;

			var objAsPeripheral = obj as BLEService;
			if (objAsPeripheral is null)
				return false;
			else
				return objAsPeripheral.ID == ID;
		}
		
		/// <summary>
		/// Determines wheter the the provided object is equal to the current instance. It provides an operational abstraction of the Equals method.
		/// </summary>
		/// <returns>true for a match, false otherwise</returns>
		/// <param name="lhs">Object to evaluate</param>
		/// <param name="rhs">Object to evaluate</param>
		public static bool operator ==(BLEService lhs, BLEService rhs)
		{
			// Two null references are equal and a null never equals an instance; the null check on
			// lhs avoids calling Equals on null.
			if (lhs is null)
			{
				if (rhs is null)
				{
					return true;
				}
				return false;
			}
			return lhs.Equals(rhs);
		}
		
		/// <summary>
		/// Determines wheter the the provided object is equal to the current instance. A simple operational abstraction of the Equals method.
		/// </summary>
		/// <returns>true for a match, false otherwise</returns>
		/// <param name="lhs">Object to evaluate</param>
		/// <param name="rhs">Object to evaluate</param>
		public static bool operator !=(BLEService lhs, BLEService rhs)
		{
			return !(lhs == rhs);
		}

		/// <summary>
		/// Gets the ID.GetHashCode()
		/// </summary>
		/// <returns>The hash code.</returns>
		public override int GetHashCode()
		{
			// Hashes on ID alone to stay consistent with Equals.
			return ID.GetHashCode();
		}
	}
}
