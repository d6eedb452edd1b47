/*
 * Holds one important card as plain string fields plus a completion percentage, each exposed as a
 * get/set property so the card can be bound into grids. ImportantCardCore fills part of these from
 * server entities. It compares instances through Equals when syncing the shown list, so equality
 * decides whether a refreshed card replaces the displayed one or is treated as already present.
 */
using System;

namespace CyraVan
{
    public class ImportantCard
    {
        // id карточки
        private string id;
        // Дата создания
        private string createDate;
        // Дата начала работы
        private string startDate;
        // Срок
        private string dueDate;
        // Наименование
        private string taskName;
        // Полное описание
        private string fullName;
        // Процент выполнения
        private int percentCompletion;
        // Номер
        private string num;
        // Приоритет
        private string priority;
        // Коммент
        private string comment;
        // Состояние
        private string state;
        // Краткое описание
        private string description;
        // Subcretor
        private string subcreator;
        // Url
        private string url;
        // текущий исполнитель
        private string currentActor;
        /// <summary>
        /// Card kind shown to the user. The core sets a localized resource string for tasks, and
        /// the kind or type name from the server for other cards.
        /// </summary>
        private string type;

        public string Type
        {
          get { return type; }
          set { type = value; }
        }

        public string Comment
        {
            get { return comment; }
            set { comment = value; }
        }

        public string CurrentActor
        {
            get { return currentActor; }
            set { currentActor = value; }
        }
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        public string CreateDate
        {
            get { return createDate; }
            set { createDate = value; }
        }

        public string StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        public string DueDate
        {
            get { return dueDate; }
            set { dueDate = value; }
        }

        public string TaskName
        {
            get { return taskName; }
            set { taskName = value; }
        }

        public string FullName
        {
            get { return fullName; }
            set { fullName = value; }
        }

        /// <summary>
        /// Plain int with no range check. ImportantCardCore leaves it at 0 for every card it
        /// builds.
        /// </summary>
        public int PercentCompletion
        {
            get { return percentCompletion; }
            set { percentCompletion = value; }
        }

        public string Num
        {
            get { return num; }
            set { num = value; }
        }

        public string Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public string State
        {
            get { return state; }
            set { state = value; }
        }

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        public string Subcreator
        {
            get { return subcreator; }
            set { subcreator = value; }
        }

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        /// <summary>
        /// Value equality over eleven fields: id, StartDate, DueDate, TaskName, FullName,
        /// percentCompletion, Num, Priority, State, Description and Subcreator. CreateDate,
        /// Comment, CurrentActor, Url and Type are left out, so two cards that differ only in those
        /// fields are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            // The is test sends a null or foreign argument straight to false without a cast
            // exception. String == compares by value and treats two nulls as equal.
            if (obj is ImportantCard)
            {
                ImportantCard card = (ImportantCard)obj;
                if (this.id == card.id && this.StartDate == card.StartDate && this.DueDate == card.DueDate && this.TaskName == card.TaskName &&
                    this.FullName == card.FullName && this.percentCompletion == card.percentCompletion && this.Num == card.Num &&
                    this.Priority == card.Priority && this.State == card.State && this.Description == card.Description &&
                    this.Subcreator == card.Subcreator)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// From the id alone, one of the fields Equals compares, so equal cards hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return id == null ? 0 : id.GetHashCode();
        }

    }
}
