/*
 * The server encodes a sprite into one byte array: its PNG, rect, normalized pivot and pixels per
 * unit. It splits the array into 16 KiB chunks and sends one chunk per frame to a single client by
 * TargetRpc. The client collects chunks per transfer id. When every slot is filled, it joins them,
 * rebuilds the sprite and raises OnTransferCompleted with the transfer and requester ids. Sending
 * stops if this component is destroyed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Cysharp.Threading.Tasks;
using Mirror;
using UnityEngine;

namespace VALVATOR.Networking
{
    // Sends a sprite's texture data to one client in chunks, one per frame; the client rebuilds the sprite.
    public class ChunkedSpriteTransferer : NetworkBehaviour
    {
        /// <summary>
        /// 16384 bytes per chunk; only the last chunk may be shorter.
        /// </summary>
        private const int ChunkSize = 16 * 1024;

        /// <summary>
        /// Client-side buffers, one slot per chunk index; chunks may fill slots in any order, and
        /// an entry lasts until every slot is set.
        /// </summary>
        private readonly Dictionary<Guid, byte[][]> _receivedChunks = new();

        public event Action<Guid, Guid, Sprite> OnTransferCompleted;

        /// <summary>
        /// The caller chooses the transfer id; the requester id is Guid.Empty.
        /// </summary>
        [Server]
        public UniTask SendSpriteToTarget(NetworkConnectionToClient target, Sprite sprite, Guid transferId) =>
            SendAsync(target, sprite, transferId, Guid.Empty);

        /// <summary>
        /// A new transfer id is made; the requester id lets the receiver match the sprite to
        /// whoever asked for it.
        /// </summary>
        [Server]
        public UniTask SendSpriteToTargetForRequester(NetworkConnectionToClient target, Sprite sprite, Guid requesterId) =>
            SendAsync(target, sprite, Guid.NewGuid(), requesterId);

        private async UniTask SendAsync(NetworkConnectionToClient target, Sprite sprite, Guid transferId, Guid requesterId)
        {
            var data = Encode(sprite);
            // Ceiling division. Example: 40000 bytes gives (40000 + 16383) / 16384 = 3 chunks of
            // 16384, 16384 and 7232 bytes.
            var chunkCount = (data.Length + ChunkSize - 1) / ChunkSize;
            for (var index = 0; index < chunkCount; index++)
            {
                // Waits one frame before each chunk, including the first; destroying the component
                // cancels the wait, which ends the send with an OperationCanceledException.
                await UniTask.DelayFrame(1, cancellationToken: this.GetCancellationTokenOnDestroy());
                var offset = index * ChunkSize;
                var chunk = data.AsSpan(offset, Math.Min(ChunkSize, data.Length - offset)).ToArray();
                TargetReceiveChunk(target, transferId, requesterId, index, chunkCount, chunk);
            }
        }

        [TargetRpc]
        private void TargetReceiveChunk(NetworkConnectionToClient target, Guid transferId, Guid requesterId, int index, int chunkCount, byte[] chunk)
        {
            if (!_receivedChunks.TryGetValue(transferId, out var chunks))
            {
                // The array is sized by whichever chunk of a transfer arrives first; later chunks
                // of that transfer index into it.
                chunks = new byte[chunkCount][];
                _receivedChunks[transferId] = chunks;
            }

            chunks[index] = chunk;
            if (chunks.Any(received => received == null))
            {
                return;
            }

            _receivedChunks.Remove(transferId);
            OnTransferCompleted?.Invoke(transferId, requesterId, Decode(chunks.SelectMany(received => received).ToArray()));
        }

        // The texture's PNG image, then the sprite rect, pivot and pixels per unit.
        private static byte[] Encode(Sprite sprite)
        {
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            var png = sprite.texture.EncodeToPNG();
            writer.Write(png.Length);
            writer.Write(png);
            var rect = sprite.rect;
            // The pivot is divided by the rect size, giving 0–1, because Sprite.pivot is in pixels
            // while Sprite.Create expects a normalized pivot.
            foreach (var value in new[] { rect.x, rect.y, rect.width, rect.height, sprite.pivot.x / rect.width, sprite.pivot.y / rect.height, sprite.pixelsPerUnit })
            {
                writer.Write(value);
            }

            writer.Flush();
            return stream.ToArray();
        }

        private static Sprite Decode(byte[] data)
        {
            using var reader = new BinaryReader(new MemoryStream(data));
            // The 2×2 size is only a start; LoadImage resizes the texture to the PNG's dimensions.
            var texture = new Texture2D(2, 2);
            texture.LoadImage(reader.ReadBytes(reader.ReadInt32()));
            // Reads in the order Encode wrote: the length-prefixed PNG, then seven floats.
            var rect = new Rect(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            var pivot = new Vector2(reader.ReadSingle(), reader.ReadSingle());
            return Sprite.Create(texture, rect, pivot, reader.ReadSingle());
        }
    }
}
