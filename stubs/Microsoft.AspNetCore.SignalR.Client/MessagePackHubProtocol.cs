// Stand-in for Microsoft.AspNetCore.SignalR.Protocols.MessagePack, which has no version that
// loads beside SignalR.Client 1.2.14: the MessagePack encoding (version 1) of the SignalR hub
// protocol, written over the served MessagePack 1.7.3.4 package. Each message is a MessagePack
// array prefixed by its length as a variable-length integer; objects are maps keyed by
// property name.
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Runtime.ExceptionServices;
using MessagePack;
using MessagePack.Resolvers;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.SignalR.Protocol;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.AspNetCore.SignalR.Client
{
    public static class MessagePackProtocolDependencyInjectionExtensions
    {
        public static TBuilder AddMessagePackProtocol<TBuilder>(this TBuilder builder) where TBuilder : ISignalRBuilder
        {
            builder.Services.TryAddEnumerable(ServiceDescriptor.Singleton<IHubProtocol, MessagePackHubProtocol>());
            return builder;
        }
    }

    public class MessagePackHubProtocol : IHubProtocol
    {
        private const int InvocationType = 1;
        private const int StreamItemType = 2;
        private const int CompletionType = 3;
        private const int StreamInvocationType = 4;
        private const int CancelInvocationType = 5;
        private const int PingType = 6;
        private const int CloseType = 7;
        private const int ErrorResult = 1;
        private const int VoidResult = 2;
        private const int NonVoidResult = 3;

        private static readonly IFormatterResolver Resolver = ContractlessStandardResolver.Instance;

        public string Name => "messagepack";
        public int Version => 1;
        public TransferFormat TransferFormat => TransferFormat.Binary;

        public bool IsVersionSupported(int version) => version == Version;

        public bool TryParseMessage(ref ReadOnlySequence<byte> input, IInvocationBinder binder, out HubMessage message)
        {
            message = null;
            var prefix = input.Slice(0, Math.Min(5, input.Length)).ToArray();
            long length = 0;
            int prefixLength = 0;
            for (int shift = 0; ; shift += 7)
            {
                if (prefixLength == prefix.Length)
                {
                    // When all five prefix bytes carry the continuation bit, this returns false as
                    // though more data were still to come, and a fifth byte that gives a length of
                    // 2 GB or more is accepted; the library's parser throws in both cases, while,
                    // like this stub, it returns false when fewer bytes than the prefix needs have
                    // arrived.
                    return false;
                }
                byte b = prefix[prefixLength++];
                length |= (long)(b & 0x7f) << shift;
                if ((b & 0x80) == 0)
                {
                    break;
                }
            }
            if (input.Length < prefixLength + length)
            {
                return false;
            }
            var payload = input.Slice(prefixLength, length).ToArray();
            input = input.Slice(prefixLength + length);
            message = ParseMessage(payload, binder);
            return message != null;
        }

        private static HubMessage ParseMessage(byte[] bytes, IInvocationBinder binder)
        {
            int offset = 0;
            int count = MessagePackBinary.ReadArrayHeader(bytes, offset, out int size);
            offset += size;
            int type = MessagePackBinary.ReadInt32(bytes, offset, out size);
            offset += size;
            switch (type)
            {
                case InvocationType:
                case StreamInvocationType:
                {
                    var headers = ReadHeaders(bytes, ref offset);
                    string invocationId = ReadString(bytes, ref offset);
                    string target = ReadString(bytes, ref offset);
                    HubMessage message;
                    try
                    {
                        var arguments = ReadArguments(bytes, ref offset, binder.GetParameterTypes(target));
                        message = type == InvocationType
                            ? (HubMessage)new InvocationMessage(invocationId, target, arguments) { Headers = headers }
                            : new StreamInvocationMessage(invocationId, target, arguments) { Headers = headers };
                    }
                    catch (Exception e)
                    {
                        message = new InvocationBindingFailureMessage(invocationId, target, ExceptionDispatchInfo.Capture(e));
                    }
                    return message;
                }
                case StreamItemType:
                {
                    var headers = ReadHeaders(bytes, ref offset);
                    string invocationId = ReadString(bytes, ref offset);
                    var item = ReadValue(bytes, ref offset, binder.GetReturnType(invocationId));
                    return new StreamItemMessage(invocationId, item) { Headers = headers };
                }
                case CompletionType:
                {
                    var headers = ReadHeaders(bytes, ref offset);
                    string invocationId = ReadString(bytes, ref offset);
                    int resultKind = MessagePackBinary.ReadInt32(bytes, offset, out size);
                    offset += size;
                    CompletionMessage completion;
                    switch (resultKind)
                    {
                        case ErrorResult:
                            completion = CompletionMessage.WithError(invocationId, ReadString(bytes, ref offset));
                            break;
                        case NonVoidResult:
                            completion = CompletionMessage.WithResult(invocationId, ReadValue(bytes, ref offset, binder.GetReturnType(invocationId)));
                            break;
                        case VoidResult:
                            completion = CompletionMessage.Empty(invocationId);
                            break;
                        default:
                            throw new InvalidDataException($"Invalid completion result kind {resultKind}");
                    }
                    completion.Headers = headers;
                    return completion;
                }
                case CancelInvocationType:
                {
                    var headers = ReadHeaders(bytes, ref offset);
                    return new CancelInvocationMessage(ReadString(bytes, ref offset)) { Headers = headers };
                }
                case PingType:
                    return PingMessage.Instance;
                case CloseType:
                    return new CloseMessage(count > 1 ? ReadString(bytes, ref offset) : null);
                default:
                    // Message types of later protocol versions are skipped.
                    return null;
            }
        }

        private static Dictionary<string, string> ReadHeaders(byte[] bytes, ref int offset)
        {
            int count = MessagePackBinary.ReadMapHeader(bytes, offset, out int size);
            offset += size;
            var headers = count > 0 ? new Dictionary<string, string>() : null;
            for (int i = 0; i < count; i++)
            {
                string key = ReadString(bytes, ref offset);
                headers[key] = ReadString(bytes, ref offset);
            }
            return headers;
        }

        private static string ReadString(byte[] bytes, ref int offset)
        {
            string value = MessagePackBinary.ReadString(bytes, offset, out int size);
            offset += size;
            return value;
        }

        private static object[] ReadArguments(byte[] bytes, ref int offset, IReadOnlyList<Type> types)
        {
            int count = MessagePackBinary.ReadArrayHeader(bytes, offset, out int size);
            offset += size;
            if (count != types.Count)
            {
                throw new InvalidDataException($"Invocation provides {count} argument(s) but target expects {types.Count}.");
            }
            var arguments = new object[count];
            for (int i = 0; i < count; i++)
            {
                arguments[i] = ReadValue(bytes, ref offset, types[i]);
            }
            return arguments;
        }

        private static object ReadValue(byte[] bytes, ref int offset, Type type)
        {
            int size = MessagePackBinary.ReadNextBlock(bytes, offset);
            var block = new byte[size];
            Buffer.BlockCopy(bytes, offset, block, 0, size);
            offset += size;
            return MessagePackSerializer.NonGeneric.Deserialize(type ?? typeof(object), block, Resolver);
        }

        public void WriteMessage(HubMessage message, IBufferWriter<byte> output)
        {
            var bytes = GetMessageBytes(message);
            output.Write(bytes.Span);
        }

        public ReadOnlyMemory<byte> GetMessageBytes(HubMessage message)
        {
            var body = new MemoryStream();
            switch (message)
            {
                case InvocationMessage invocation:
                    WriteInvocation(body, InvocationType, invocation);
                    break;
                case StreamInvocationMessage streamInvocation:
                    WriteInvocation(body, StreamInvocationType, streamInvocation);
                    break;
                case StreamItemMessage streamItem:
                    MessagePackBinary.WriteArrayHeader(body, 4);
                    MessagePackBinary.WriteInt32(body, StreamItemType);
                    WriteHeaders(body, streamItem.Headers);
                    MessagePackBinary.WriteString(body, streamItem.InvocationId);
                    WriteValue(body, streamItem.Item);
                    break;
                case CompletionMessage completion:
                    int resultKind = completion.Error != null ? ErrorResult : completion.HasResult ? NonVoidResult : VoidResult;
                    MessagePackBinary.WriteArrayHeader(body, resultKind == VoidResult ? 4 : 5);
                    MessagePackBinary.WriteInt32(body, CompletionType);
                    WriteHeaders(body, completion.Headers);
                    MessagePackBinary.WriteString(body, completion.InvocationId);
                    MessagePackBinary.WriteInt32(body, resultKind);
                    if (resultKind == ErrorResult)
                    {
                        MessagePackBinary.WriteString(body, completion.Error);
                    }
                    else if (resultKind == NonVoidResult)
                    {
                        WriteValue(body, completion.Result);
                    }
                    break;
                case CancelInvocationMessage cancel:
                    MessagePackBinary.WriteArrayHeader(body, 3);
                    MessagePackBinary.WriteInt32(body, CancelInvocationType);
                    WriteHeaders(body, cancel.Headers);
                    MessagePackBinary.WriteString(body, cancel.InvocationId);
                    break;
                case PingMessage _:
                    MessagePackBinary.WriteArrayHeader(body, 1);
                    MessagePackBinary.WriteInt32(body, PingType);
                    break;
                case CloseMessage close:
                    MessagePackBinary.WriteArrayHeader(body, 2);
                    MessagePackBinary.WriteInt32(body, CloseType);
                    WriteNullableString(body, close.Error);
                    break;
                default:
                    throw new InvalidDataException($"Unexpected message type: {message.GetType().Name}");
            }

            var framed = new MemoryStream();
            for (long length = body.Length; ; length >>= 7)
            {
                byte b = (byte)(length & 0x7f);
                if (length > 0x7f)
                {
                    framed.WriteByte((byte)(b | 0x80));
                    continue;
                }
                framed.WriteByte(b);
                break;
            }
            body.Position = 0;
            body.CopyTo(framed);
            return framed.ToArray();
        }

        private static void WriteInvocation(Stream body, int type, HubMethodInvocationMessage invocation)
        {
            MessagePackBinary.WriteArrayHeader(body, 5);
            MessagePackBinary.WriteInt32(body, type);
            WriteHeaders(body, invocation.Headers);
            WriteNullableString(body, invocation.InvocationId);
            MessagePackBinary.WriteString(body, invocation.Target);
            MessagePackBinary.WriteArrayHeader(body, invocation.Arguments?.Length ?? 0);
            foreach (var argument in invocation.Arguments ?? new object[0])
            {
                WriteValue(body, argument);
            }
        }

        private static void WriteHeaders(Stream body, IDictionary<string, string> headers)
        {
            MessagePackBinary.WriteMapHeader(body, headers?.Count ?? 0);
            foreach (var header in headers ?? new Dictionary<string, string>())
            {
                MessagePackBinary.WriteString(body, header.Key);
                MessagePackBinary.WriteString(body, header.Value);
            }
        }

        private static void WriteNullableString(Stream body, string value)
        {
            if (value == null)
            {
                MessagePackBinary.WriteNil(body);
            }
            else
            {
                MessagePackBinary.WriteString(body, value);
            }
        }

        private static void WriteValue(Stream body, object value)
        {
            if (value == null)
            {
                MessagePackBinary.WriteNil(body);
            }
            else
            {
                MessagePackSerializer.NonGeneric.Serialize(value.GetType(), body, value, Resolver);
            }
        }
    }
}
