/*
 * Works out how a driver definition has changed and writes the difference to a PostgreSQL database
 * through an open Npgsql connection. Each Compare method splits an old and a new list into items
 * to add, delete or update and stores them in the instance fields. The Update methods call a
 * Compare method and then run the entities' own Delete, Update and Insert calls over those fields.
 * UpdateDriver is the entry point: it writes the driver row if it changed, then walks groups, dev
 * types with their messages, actions and menus, and profile types with their profiles. Because the
 * results live in shared fields, the Clear methods must run before a comparison whose early
 * returns would otherwise leave earlier results in place.
 */
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml.DriverEntities;

namespace TelnoLio.Bastion.Aries.Utils.CheckVersionAppXml
{
    public class DriverInfoUpdater
    {
        /// <summary>
        /// Results of the latest comparison. Add lists hold items found only in the new list,
        /// delete lists hold items found only in the old one, and update lists with New in the name
        /// hold the new-side object of each matched item. _updateDevTypeOldList and
        /// _updateDevTypeNewList are the two sides of the same matched dev types. Menus have no
        /// update list because they are replaced outright.
        /// </summary>
        private List<GroupType> _addGroupList = new List<DriverEntities.GroupType>();
        private List<GroupType> _updateGroupNewList = new List<DriverEntities.GroupType>();
        private List<GroupType> _deleteGroupList = new List<DriverEntities.GroupType>();
        private List<DevType> _addDevTypeList = new List<DriverEntities.DevType>();
        private List<DevType> _updateDevTypeOldList = new List<DriverEntities.DevType>();
        private List<DevType> _updateDevTypeNewList = new List<DriverEntities.DevType>();
        private List<DevType> _deleteDevTypeList = new List<DriverEntities.DevType>();
        private List<DeviceMessage> _addDeviceMessageList = new List<DriverEntities.DeviceMessage>();
        private List<DeviceMessage> _updateDeviceMessageNewList = new List<DriverEntities.DeviceMessage>();
        private List<DeviceMessage> _deleteDeviceMessageList = new List<DriverEntities.DeviceMessage>();
        private List<DeviceAction> _addDeviceActionList = new List<DriverEntities.DeviceAction>();
        private List<DeviceAction> _updateDeviceActionNewList = new List<DriverEntities.DeviceAction>();
        private List<DeviceAction> _deleteDeviceActionList = new List<DriverEntities.DeviceAction>();
        private List<DeviceMenu> _addDeviceMenuList = new List<DriverEntities.DeviceMenu>();
        private List<DeviceMenu> _deleteDeviceMenuList = new List<DriverEntities.DeviceMenu>();


        public void CompareGroupList(List<GroupType> oldList, List<GroupType> newList)
        {
            // With one side null, the whole other side becomes additions or deletions and the
            // remaining lists keep whatever they held before; with both null nothing is assigned.
            if (oldList == null)
            {
                if (newList == null) return;
                _addGroupList = newList;
                return;
            }
            if (newList == null)
            {
                _deleteGroupList = oldList;
                return;
            }
            // Except and Intersect treat the lists as sets under the given comparer, so items with
            // the same key count once; add and delete are decided by key alone.
            _addGroupList = newList.Except(oldList, new GroupTypeKeyComparer()).ToList();
            _deleteGroupList = oldList.Except(newList, new GroupTypeKeyComparer()).ToList();
            // Items that share a key but differ under the full comparer are updates. Example: old
            // {A key 1, B key 2}, new {A' key 1 with a changed field, C key 3} gives add {C},
            // delete {B}, all {A'}, same {} and so update {A'}.
            List<GroupType> all = newList.Intersect(oldList, new GroupTypeKeyComparer()).ToList();
            List<GroupType> same = newList.Intersect(oldList, new GroupTypeFullComparer()).ToList();
            // Intersect yields elements of the first sequence, so the update list holds the
            // new-side objects that carry the changed values.
            _updateGroupNewList = all.Except(same, new GroupTypeKeyComparer()).ToList();
        }
        public void CompareDevTypeList(List<DevType> oldList, List<DevType> newList)
        {
            if (oldList == null)
            {
                if (newList == null) return;
                _addDevTypeList = newList;
                return;
            }
            if (newList == null)
            {
                _deleteDevTypeList = oldList;
                return;
            }
            // Dev types are matched with the full comparer only, so a dev type that differs in any
            // compared field lands in both the add and the delete list rather than in an update
            // list.
            _addDevTypeList = newList.Except(oldList, new DevTypeFullComparer()).ToList();
            _deleteDevTypeList = oldList.Except(newList, new DevTypeFullComparer()).ToList();

            // The two matched lists hold the old-side and new-side objects of the same dev types;
            // callers pair them again with the same comparer to reach each one's child lists.
            _updateDevTypeOldList = oldList.Intersect(newList, new DevTypeFullComparer()).ToList();
            _updateDevTypeNewList = newList.Intersect(oldList, new DevTypeFullComparer()).ToList();
        }

        public void CompareDeviceMessageList(List<DeviceMessage> oldList, List<DeviceMessage> newList)
        {
            if (oldList == null)
            {
                if (newList == null) return;
                _addDeviceMessageList = newList;
                return;
            }
            if (newList == null)
            {
                _deleteDeviceMessageList = oldList;
                return;
            }

            // Same scheme as for groups: key comparer for add and delete, full comparer to drop
            // unchanged matches from the update list.
            _addDeviceMessageList = newList.Except(oldList, new DeviceMessageKeyComparer()).ToList();
            _deleteDeviceMessageList = oldList.Except(newList, new DeviceMessageKeyComparer()).ToList();

            List<DeviceMessage> all = newList.Intersect(oldList, new DeviceMessageKeyComparer()).ToList();
            List<DeviceMessage> same = newList.Intersect(oldList, new DeviceMessageFullComparer()).ToList();
            _updateDeviceMessageNewList = all.Except(same, new DeviceMessageKeyComparer()).ToList();
        }
        public void CompareDeviceActionList(List<DeviceAction> oldList, List<DeviceAction> newList)
        {
            if (oldList == null)
            {
                if (newList == null) return;
                _addDeviceActionList = newList;
                return;
            }
            if (newList == null)
            {
                _deleteDeviceActionList = oldList;
                return;
            }
            _addDeviceActionList = newList.Except(oldList, new DeviceActionKeyComparer()).ToList();
            _deleteDeviceActionList = oldList.Except(newList, new DeviceActionKeyComparer()).ToList();

            List<DeviceAction> all = newList.Intersect(oldList, new DeviceActionKeyComparer()).ToList();
            List<DeviceAction> same = newList.Intersect(oldList, new DeviceActionFullComparer()).ToList();
            _updateDeviceActionNewList = all.Except(same, new DeviceActionKeyComparer()).ToList();
        }

        public void CompareDeviceMenu(List<DeviceMenu> oldList, List<DeviceMenu> newList)
        {
            // Menus are not matched item by item, and unlike the other Compare methods, two null
            // lists reset both fields to empty.
            if (oldList == null)
            {
                if (newList == null) { _addDeviceMenuList = new List<DriverEntities.DeviceMenu>(); _deleteDeviceMenuList = new List<DriverEntities.DeviceMenu>(); return; }
                _addDeviceMenuList = newList;
                return;
            }
            if (newList == null)
            {
                _deleteDeviceMenuList = oldList;
                return;
            }
            // With both lists present, every old menu is to be deleted and every new one inserted.
            _addDeviceMenuList = newList;
            _deleteDeviceMenuList = oldList;
        }
        /// <summary>
        /// Runs the dev type comparison and the child comparisons without touching the database.
        /// Each matched dev type's child comparison replaces the message, action and menu lists
        /// left by the previous one, and groups are compared last.
        /// </summary>
        public void CompareDriver(Driver oldDriver, Driver newDriver)
        {
            CompareDevTypeList(oldDriver.DevTypeList, newDriver.DevTypeList);
            DevTypeFullComparer deviceFullComparer = new DevTypeFullComparer();
            foreach (DevType oldDev in _updateDevTypeOldList)
            {
                // The new-side list was built from the same intersection under this comparer, so a
                // matching element is expected; First throws InvalidOperationException if none is
                // found.
                DevType newDev = _updateDevTypeNewList.First(x => deviceFullComparer.Equals(x, oldDev));
                CompareDeviceMessageList(oldDev.DeviceMessageList, newDev.DeviceMessageList);
                CompareDeviceActionList(oldDev.DeviceActionList, newDev.DeviceActionList);
                CompareDeviceMenu(oldDev.DeviceMenuList, newDev.DeviceMenuList);
            }
            CompareGroupList(oldDriver.GroupTypeList, newDriver.GroupTypeList);


        }

        /// <summary>
        /// Resets the driver-level results; UpdateDriver calls it first because the Compare
        /// methods' early returns leave some lists unassigned, which would otherwise carry results
        /// from an earlier run.
        /// </summary>
        public void ClearDriverLists()
        {
            _addGroupList = new List<GroupType>();
            _updateGroupNewList = new List<GroupType>();
            _deleteGroupList = new List<GroupType>();
            _addDevTypeList = new List<DevType>();
            _updateDevTypeOldList = new List<DevType>();
            _updateDevTypeNewList = new List<DevType>();
            _deleteDevTypeList = new List<DevType>();
        }
        /// <summary>
        /// Resets the child results; UpdateDevTypeList calls it before each matched dev type so one
        /// dev type's message, action or menu lists are not written again under the next one's id.
        /// </summary>
        public void ClearDevTypeLists()
        {
            _addDeviceMessageList = new List<DeviceMessage>();
            _updateDeviceMessageNewList = new List<DeviceMessage>();
            _deleteDeviceMessageList = new List<DeviceMessage>();
            _addDeviceActionList = new List<DeviceAction>();
            _updateDeviceActionNewList = new List<DeviceAction>();
            _deleteDeviceActionList = new List<DeviceAction>();
            _addDeviceMenuList = new List<DeviceMenu>();
            _deleteDeviceMenuList = new List<DeviceMenu>();
        }

        /// <summary>
        /// The driver row is rewritten only when the full comparer sees a difference. All child
        /// writes use the old driver's Id and run in the order groups, dev types, profile types.
        /// </summary>
        public void UpdateDriver(NpgsqlConnection conn, Driver oldDriver, Driver newDriver)
        {
            ClearDriverLists();
            DriverFullComparer comparer = new DriverFullComparer();
            int driverId = oldDriver.Id;
            if (!comparer.Equals(oldDriver, newDriver))
            {
                newDriver.Update(conn);
            }
            UpdateGroupList(conn, oldDriver.GroupTypeList, newDriver.GroupTypeList, driverId);
            UpdateDevTypeList(conn, oldDriver.DevTypeList, newDriver.DevTypeList, driverId);
            UpdateProfileTypeList(conn, driverId, oldDriver.ProfileTypeList, newDriver.ProfileTypeList);
        }



        /// <summary>
        /// Deletes removed dev types first, then syncs the children of matched ones, then inserts
        /// new ones. A dev type changed in any compared field appears in both the delete and add
        /// lists, so it is removed before its new form is inserted.
        /// </summary>
        private void UpdateDevTypeList(
            NpgsqlConnection conn,
            List<DevType> oldList,
            List<DevType> newList,
            int driverId)
        {
            CompareDevTypeList(oldList, newList);



            foreach (DevType devType in _deleteDevTypeList)
            {
                devType.Delete(conn, driverId);
            }

            DevTypeFullComparer comparer = new DevTypeFullComparer();
            foreach (DevType oldDevType in _updateDevTypeOldList)
            {
                ClearDevTypeLists();
                DevType newDevType = _updateDevTypeNewList.First(x => comparer.Equals(x, oldDevType));
                // Child rows are written under the Id taken from the old-side dev type.
                int devTypeId = oldDevType.Id;
                UpdateDeviceMessageList(oldDevType.DeviceMessageList, newDevType.DeviceMessageList, conn, driverId, devTypeId);
                UpdateDeviceActionList(oldDevType.DeviceActionList, newDevType.DeviceActionList, conn, driverId, devTypeId);
                UpdateDeviceMenu(oldDevType.DeviceMenuList, newDevType.DeviceMenuList, conn, driverId, devTypeId);
            }

            foreach (DevType devType in _addDevTypeList)
            {
                devType.Insert(conn, driverId);
            }
        }
        /// <summary>
        /// Deletes every old menu of the dev type and then inserts every new one, as set up by
        /// CompareDeviceMenu; with both lists null nothing is written.
        /// </summary>
        private void UpdateDeviceMenu(
            List<DeviceMenu> oldList,
            List<DeviceMenu> newList,
            NpgsqlConnection conn,
            int driverId,
            int devTypeId)
        {
            CompareDeviceMenu(oldList, newList);

            foreach (DeviceMenu deviceMenu in _deleteDeviceMenuList)
            {
                deviceMenu.Delete(conn, driverId, devTypeId);
            }
            foreach (DeviceMenu deviceMenu in _addDeviceMenuList)
            {
                deviceMenu.Insert(conn, driverId, devTypeId);
            }
        }
        /// <summary>
        /// Writes in the order delete, update, insert, using the new-side objects for updates so
        /// the changed values reach the stored rows.
        /// </summary>
        private void UpdateDeviceActionList(
            List<DeviceAction> oldList,
            List<DeviceAction> newList,
            NpgsqlConnection conn,
            int driverId,
            int devTypeId)
        {
            CompareDeviceActionList(oldList, newList);

            foreach (DeviceAction devAction in _deleteDeviceActionList)
            {
                devAction.Delete(conn, driverId, devTypeId);
            }
            foreach (DeviceAction devAction in _updateDeviceActionNewList)
            {
                devAction.Update(conn, driverId, devTypeId);
            }
            foreach (DeviceAction devAction in _addDeviceActionList)
            {
                devAction.Insert(conn, driverId, devTypeId);
            }
        }
        /// <summary>
        /// Same delete, update, insert order as for actions.
        /// </summary>
        private void UpdateDeviceMessageList(
            List<DeviceMessage> oldList,
            List<DeviceMessage> newList,
            NpgsqlConnection conn,
            int driverId,
            int devTypeId)
        {
            CompareDeviceMessageList(oldList, newList);

            foreach (DeviceMessage devMsg in _deleteDeviceMessageList)
            {
                devMsg.Delete(conn, driverId, devTypeId);
            }
            foreach (DeviceMessage devMsg in _updateDeviceMessageNewList)
            {
                devMsg.Update(conn, driverId, devTypeId);
            }
            foreach (DeviceMessage devMsg in _addDeviceMessageList)
            {
                devMsg.Insert(conn, driverId, devTypeId);
            }
        }
        /// <summary>
        /// Unlike the dev type children, groups are inserted before deletions and updates run.
        /// </summary>
        private void UpdateGroupList(
            NpgsqlConnection conn,
            List<GroupType> oldList,
            List<GroupType> newList,
            int driverId)
        {
            CompareGroupList(oldList, newList);



            foreach (GroupType item in _addGroupList)
            {
                item.Insert(conn, driverId);
            }

            foreach (GroupType item in _deleteGroupList)
            {
                item.Delete(conn, driverId);
            }

            foreach (GroupType item in _updateGroupNewList)
            {
                item.Update(conn, driverId);
            }
        }

        /// <summary>
        /// Compares in local variables instead of the shared fields. If one list is null the other
        /// side is wholly inserted or deleted; if both are null nothing is written.
        /// </summary>
        public void UpdateProfileTypeList(NpgsqlConnection conn, int driverId, List<ProfileType> oldList, List<ProfileType> newList)
        {
            if (oldList == null || newList == null)
            {
                if (oldList == null)
                {
                    if (newList == null) return;
                    foreach (ProfileType item in newList)
                    {
                        item.Insert(conn, driverId);
                    }
                }
                else
                {
                    foreach (ProfileType item in oldList)
                    {
                        item.Delete(conn, driverId);
                    }
                }

                return;
            }


            List<ProfileType> addList = newList.Except(oldList, new ProfileTypeKeyComparer()).ToList();
            List<ProfileType> deleteList = oldList.Except(newList, new ProfileTypeKeyComparer()).ToList();



            // allOld and allNew hold the old-side and new-side objects of the profile types that
            // share a key.
            List<ProfileType> allOld = oldList.Intersect(newList, new ProfileTypeKeyComparer()).ToList();
            List<ProfileType> allNew = newList.Intersect(oldList, new ProfileTypeKeyComparer()).ToList();

            foreach (ProfileType item in deleteList)
            {
                item.Delete(conn, driverId);
            }
            foreach (ProfileType item in addList)
            {
                item.Insert(conn, driverId);
            }

            ProfileTypeKeyComparer profileTypeKeyComparer = new ProfileTypeKeyComparer();
            ProfileTypeFullComparer comparer = new ProfileTypeFullComparer();
            foreach (ProfileType oldProfileType in allOld)
            {
                // Pairs each old profile type with its new counterpart by key.
                ProfileType newProfileType = allNew.First(x => profileTypeKeyComparer.Equals(x, oldProfileType));
                // Profiles are synced under the old profile type's DbId before the profile type
                // itself is updated; DbId.Value throws InvalidOperationException when the old
                // profile type has no DbId.
                UpdateProfileList(conn, oldProfileType.DbId.Value, oldProfileType.ProfileList, newProfileType.ProfileList);
                if (!comparer.Equals(oldProfileType, newProfileType))
                {
                    // Written from the new-side object only when a compared field differs.
                    newProfileType.Update(conn, driverId);
                }
            }
        }

        /// <summary>
        /// Same shape as UpdateProfileTypeList, but profiles that leave the definition are not
        /// deleted: SetNotPredefined is called on them, whether the new list is null or just lacks
        /// their key.
        /// </summary>
        public void UpdateProfileList(NpgsqlConnection conn, int profileTypeId, List<DriverEntities.Profile> oldList, List<DriverEntities.Profile> newList)
        {
            if (oldList == null || newList == null)
            {
                if (oldList == null)
                {
                    if (newList == null) return;
                    foreach (DriverEntities.Profile item in newList)
                    {
                        item.Insert(conn, profileTypeId);
                    }
                }
                else
                {
                    foreach (DriverEntities.Profile item in oldList)
                    {
                        item.SetNotPredefined(conn);
                    }
                }

                return;
            }


            // The add/delete split uses the key comparer, as for profile types. A profile whose key
            // stays but whose contents change is updated in place below.
            List<DriverEntities.Profile> addList = newList.Except(oldList, new DriverEntities.ProfileKeyComparer()).ToList();
            List<DriverEntities.Profile> deleteList = oldList.Except(newList, new DriverEntities.ProfileKeyComparer()).ToList();



            List<DriverEntities.Profile> allOld = oldList.Intersect(newList, new DriverEntities.ProfileKeyComparer()).ToList();
            List<DriverEntities.Profile> allNew = newList.Intersect(oldList, new DriverEntities.ProfileKeyComparer()).ToList();

            foreach (DriverEntities.Profile item in deleteList)
            {
                item.SetNotPredefined(conn);
            }
            foreach (DriverEntities.Profile item in addList)
            {
                item.Insert(conn, profileTypeId);
            }

            ProfileKeyComparer profileKeyComparer = new ProfileKeyComparer();
            ProfileFullComparer comparer = new ProfileFullComparer();
            foreach (DriverEntities.Profile oldProfile in allOld)
            {
                // The key comparer finds the new counterpart; the full comparer below decides
                // whether a write is needed.
                DriverEntities.Profile newProfile = allNew.First(x => profileKeyComparer.Equals(oldProfile, x));
                if (!comparer.Equals(oldProfile, newProfile))
                {
                    // The profile read from the file has no DbId; the stored row takes its values.
                    new DriverEntities.Profile(oldProfile.DbId, newProfile.Name, newProfile.Description, newProfile.IsPredefined).Update(conn, profileTypeId);
                }
            }
        }
    }
}
