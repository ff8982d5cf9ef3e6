/*
 * Defines two Prism publish/subscribe events and the payloads they carry. AppEvent delivers an
 * AppData, which is just an operation-type string and an argument string. ModbusEvent delivers a
 * MsgData, which describes one register operation on a device: who asked for it, the address and
 * count, and any value to write. MsgData also holds fields that are filled in later through
 * setters, such as the result, the timestamps, the round-trip time and the error code. Most
 * properties wrap public fields, so code that writes the field and code that uses the property
 * change the same state.
 */
using Prism.Events;
using System;
using System.Linq;
using System.Net.Sockets;

namespace Common
{
    /// <summary>
    /// Subscribers to this event receive an AppData payload; the event adds no state of its own to
    /// Prism's base class.
    /// </summary>
    public class AppEvent : PubSubEvent<AppData>
    {
        public AppEvent(): base()
        {

        }
    }

    public class AppData
    {
        public string appOperType;
        public string arguments;
        /// <summary>
        /// Both strings are stored as given, with no null check, unlike MsgData's constructor.
        /// </summary>
        public AppData(string appOperType, string arguments)
        {
            this.appOperType = appOperType;
            this.arguments = arguments;
        }
    }

    /// <summary>
    /// Publishers pass a MsgData, and every subscriber receives the same instance, so any change
    /// one handler makes is visible to the others.
    /// </summary>
    public class ModbusEvent : PubSubEvent<MsgData>
    {
        public ModbusEvent() : base()
        {
        }
    }

    public class MsgData
    {
        #region ----------Datos-internos-de-comunicación---------------------
        public int operId;          // Identificador interno de la operación
        public string deviceId;     // Identificador del dispositivo 
        public string callerId;     // Identificador del objeto solicitante
        #endregion

        #region -----Datos-para-el-TxRx-con-el-Slave------------------------
        public CommOperType operation;     // Tipo de operación
        public ushort regAddr;             // Dirección de registro
        public int regCnt;                 // Contador de registros
        /// <summary>
        /// The constructor only assigns this for WRITE, as a one-element array; for every other
        /// operation it stays null unless set elsewhere.
        /// </summary>
        public ushort[] val;               // Datos a escribir
        #endregion

        #region -----Datos-del-proceso--------------------------
        public int tag;                                 // Tag
        public bool cancelled;                           // Indica si la orden ha sido cancelada 
        public CommOperResult result;                   // Resultado de su ejecución
        public DateTime gotAnswerTime;                  // Fecha de respuesta
        #endregion

        private DateTime orderTime;                     // Instante en que a la operación le sitúan en el queue
        private DateTime phySendTime;                   // Coincide con el instante de salida físico
        private double roundtripTime;                   // Tiempo de envio y recepción.
        /// <summary>
        /// Only code in the same assembly can change this after construction; the constructor maps
        /// highPriority true to 1 and false to 0.
        /// </summary>
        public int Priority { get; internal set; }                  // Prioridad de la operación (la espera que tiene en la cola, solo se la suele aplicar a escrituras nuevas)
        #region --------Datos-internos-de-error--------------------
        public string errorCode;                        // Código de error
        #endregion


        // Constructor (Nueva operación solicitada)
        public MsgData(string deviceId,
                        string callerId,
                        CommOperType operation,
                        int operId,
                        UInt16 regAddr,
                        int regCnt,
                        int tag = 0,
                        bool highPriority= false,
                        UInt16 value = 0
                        )
        {
            // Both ids are checked before any other field is assigned, so a null id throws
            // ArgumentNullException and no object is returned.
            this.deviceId = deviceId ?? throw new ArgumentNullException(nameof(deviceId));
            this.callerId = callerId ?? throw new ArgumentNullException(nameof(callerId));
            this.operation = operation;
            this.operId = operId;
            this.regAddr = regAddr;
            this.tag = tag;
            this.regCnt = regCnt;

            // For example, WRITE with value 7 gives val {7}, and Value then reads "7"; regCnt is
            // stored as passed, separately from the array length.
            if (operation == CommOperType.WRITE) this.val = new UInt16[] { value };
            Priority = (highPriority) ? 1 : 0;
            cancelled = false;
        }

        /// <summary>
        /// This and the similar properties below read and write the public fields directly, so both
        /// access paths share one storage.
        /// </summary>
        public int OperId
        {
            get
            {
                return this.operId;
            }
            set
            {
                this.operId = value;
            }
        }

        public string DeviceId
        {
            get
            {
                return this.deviceId;
            }
            set
            {
                this.deviceId = value;
            }
        }

        public string CallerId
        {
            get
            {
                return this.callerId;
            }
            set
            {
                this.callerId = value;
            }
        }

        public CommOperType Operation
        {
            get
            {
                return this.operation;
            }
            set
            {
                this.operation = value;
            }
        }

        public ushort RegAddr
        {
            get
            {
                return this.regAddr;
            }
            set
            {
                this.regAddr = value;
            }
        }

        /// <summary>
        /// The getter is read-only and formats val, for example {10, 20} gives "10,20", and a null
        /// array gives an empty string.
        /// </summary>
        public string Value
        {
            get
            {
                if (val == null)
                {
                    return "";
                }
                return string.Join(",", val);
            }
        }

        public int Tag
        {
            get
            {
                return this.tag;
            }
            set
            {
                this.tag = value;
            }
        }

        public CommOperResult Result
        {
            get
            {
                return this.result;
            }
            set
            {
                this.result = value;
            }
        }

        public DateTime GotAnswerTime
        {
            get
            {
                return this.gotAnswerTime;
            }
            set
            {
                this.gotAnswerTime = value;
            }
        }

        /// <summary>
        /// The three timing values are reachable from outside only through these properties,
        /// because their backing fields are private.
        /// </summary>
        public DateTime OrderTime { get => orderTime; set => orderTime = value; }
        public double RoundtripTime { get => roundtripTime; set => roundtripTime = value; }
        public DateTime PhySendTime { get => phySendTime; set => phySendTime = value; }
        public string ErrorCode { get => errorCode; set => errorCode = value; }
        public int RegCnt { get => regCnt; set => regCnt = value; }
    }
}
